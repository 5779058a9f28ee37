// Stand-in for the uPromise library's Deferred and Promise types (the typed Deferred<T> is the
// project's own, in src/uPromise/Deferred.cs). A working promise: the deferred keeps the state and
// the handlers, each promise reads it; handlers run at once when the deferred settles, or when
// they are added to one already settled.
using System;
using System.Collections.Generic;

namespace uPromise
{
    public enum PromiseState { Pending, Resolved, Rejected }

    public class Deferred
    {
        private readonly List<Action> _handlers = new List<Action>();
        private readonly List<Action<object>> _progress = new List<Action<object>>();

        public Deferred()
        {
            Promise = new Promise(this);
        }

        public Promise Promise { get; protected set; }
        public PromiseState State { get; private set; }
        public object Value { get; private set; }
        public object Error { get; private set; }
        public bool IsPending { get { return State == PromiseState.Pending; } }

        public void Resolve() { Resolve(null); }

        public void Resolve(object arg)
        {
            if (State != PromiseState.Pending) { return; }
            Value = arg;
            Settle(PromiseState.Resolved);
        }

        public void Reject() { Reject(null); }

        public void Reject(object error)
        {
            if (State != PromiseState.Pending) { return; }
            Error = error;
            Settle(PromiseState.Rejected);
        }

        public void Notify(object arg)
        {
            foreach (Action<object> p in _progress.ToArray()) { p(arg); }
        }

        private void Settle(PromiseState state)
        {
            State = state;
            Action[] handlers = _handlers.ToArray();
            _handlers.Clear();
            foreach (Action h in handlers) { h(); }
        }

        internal void OnSettled(Action handler)
        {
            if (State == PromiseState.Pending) { _handlers.Add(handler); } else { handler(); }
        }

        internal void OnProgress(Action<object> handler) { _progress.Add(handler); }
    }

    public class Promise
    {
        internal readonly Deferred Deferred;

        public Promise(Deferred deferred) { Deferred = deferred; }

        public PromiseState State { get { return Deferred.State; } }

        /// <summary>Runs the callback on success; the returned promise settles as this one does.</summary>
        public Promise Then(Action onResolved)
        {
            return Chain(() => { onResolved(); return null; });
        }

        /// <summary>Runs the callback on success and waits for the promise it returns.</summary>
        public Promise Then(Func<Promise> onResolved)
        {
            return Chain(onResolved);
        }

        public Promise<TResult> Then<TResult>(Func<Promise<TResult>> onResolved)
        {
            Deferred<TResult> next = new Deferred<TResult>();
            Deferred.OnSettled(() =>
            {
                if (Deferred.State == PromiseState.Rejected) { next.Reject(Deferred.Error); return; }
                Promise<TResult> p = onResolved();
                if (p == null) { next.Resolve(default(TResult)); return; }
                p.Deferred.OnSettled(() =>
                {
                    if (p.State == PromiseState.Resolved) { next.Resolve((TResult)p.Deferred.Value); } else { next.Reject(p.Deferred.Error); }
                });
            });
            return next.Promise;
        }

        protected Promise Chain(Func<Promise> onResolved)
        {
            Deferred next = new Deferred();
            Deferred.OnSettled(() =>
            {
                if (Deferred.State == PromiseState.Rejected) { next.Reject(Deferred.Error); return; }
                Promise p = onResolved();
                if (p == null) { next.Resolve(Deferred.Value); return; }
                p.Deferred.OnSettled(() =>
                {
                    if (p.State == PromiseState.Resolved) { next.Resolve(p.Deferred.Value); } else { next.Reject(p.Deferred.Error); }
                });
            });
            return next.Promise;
        }

        public Promise Fail(Action onRejected)
        {
            Deferred.OnSettled(() => { if (Deferred.State == PromiseState.Rejected) { onRejected(); } });
            return this;
        }

        public Promise Fail(Action<object> onRejected)
        {
            Deferred.OnSettled(() => { if (Deferred.State == PromiseState.Rejected) { onRejected(Deferred.Error); } });
            return this;
        }

        public Promise Finally(Action onSettled)
        {
            Deferred.OnSettled(onSettled);
            return this;
        }

        public Promise Done(Action onResolved)
        {
            Deferred.OnSettled(() => { if (Deferred.State == PromiseState.Resolved) { onResolved(); } });
            return this;
        }

        public Promise Progress(Action<object> onProgress)
        {
            Deferred.OnProgress(onProgress);
            return this;
        }
    }

    public class Promise<T> : Promise
    {
        public Promise(Deferred deferred) : base(deferred) { }

        private T Value { get { return Deferred.Value is T t ? t : default(T); } }

        public Promise<T> Then(Action<T> onResolved)
        {
            Deferred<T> next = new Deferred<T>();
            Deferred.OnSettled(() =>
            {
                if (Deferred.State == PromiseState.Rejected) { next.Reject(Deferred.Error); return; }
                onResolved(Value);
                next.Resolve(Value);
            });
            return next.Promise;
        }

        public Promise<TResult> Then<TResult>(Func<T, TResult> onResolved)
        {
            Deferred<TResult> next = new Deferred<TResult>();
            Deferred.OnSettled(() =>
            {
                if (Deferred.State == PromiseState.Rejected) { next.Reject(Deferred.Error); return; }
                next.Resolve(onResolved(Value));
            });
            return next.Promise;
        }

        public Promise<TResult> Then<TResult>(Func<T, Promise<TResult>> onResolved)
        {
            Deferred<TResult> next = new Deferred<TResult>();
            Deferred.OnSettled(() =>
            {
                if (Deferred.State == PromiseState.Rejected) { next.Reject(Deferred.Error); return; }
                Promise<TResult> p = onResolved(Value);
                if (p == null) { next.Resolve(default(TResult)); return; }
                p.Finally(() =>
                {
                    if (p.State == PromiseState.Resolved) { next.Resolve(p.Value); } else { next.Reject(p.Deferred.Error); }
                });
            });
            return next.Promise;
        }

        public Promise Then(Func<T, Promise> onResolved)
        {
            return Chain(() => onResolved(Value));
        }

        public new Promise<T> Fail(Action onRejected)
        {
            base.Fail(onRejected);
            return this;
        }

        public new Promise<T> Fail(Action<object> onRejected)
        {
            base.Fail(onRejected);
            return this;
        }

        public new Promise<T> Finally(Action onSettled)
        {
            base.Finally(onSettled);
            return this;
        }

        public Promise<T> Done(Action<T> onResolved)
        {
            Deferred.OnSettled(() => { if (Deferred.State == PromiseState.Resolved) { onResolved(Value); } });
            return this;
        }

        public Promise<T> Progress(Action<T> onProgress)
        {
            Deferred.OnProgress(v => onProgress(v is T t ? t : default(T)));
            return this;
        }
    }
}
