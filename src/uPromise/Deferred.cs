/*
 * Typed deferred that creates its Promise<T> bound to itself on construction and forwards typed
 * Resolve and Notify values to the untyped base.
 */
namespace uPromise
{
    public class Deferred<T> : Deferred
    {
        public Deferred() : base()
        {
            Promise = new Promise<T>(this);
        }

        public Promise<T> Promise{
            get;
            protected set;
        }

        public void Resolve(T arg)
        {
            base.Resolve(arg);
        }

        public void Notify(T arg)
        {
            base.Notify(arg);
        } 
    }
}
