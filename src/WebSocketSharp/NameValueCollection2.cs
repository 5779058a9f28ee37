/*
 * Subclasses NameValueCollection without adding behavior, passing any capacity or source
 * collection straight to the base constructors.
 */
using System.Collections.Specialized;

namespace WebSocketSharp {
    public class NameValueCollection2 : NameValueCollection {

        public NameValueCollection2()
        {
        }

        public NameValueCollection2(int capacity) : base(capacity)
        {
        }

        public NameValueCollection2(NameValueCollection nvc) : base(nvc)
        {
        }
    }
}
