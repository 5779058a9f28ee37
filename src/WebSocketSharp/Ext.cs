/*
 * Reports whether a string holds any of the given chars; no chars gives true, a null or empty
 * string gives false.
 */
using System;

namespace WebSocketSharp {

    public static class Ext {
        public static bool Contains (this string value, params char[] chars)
        {
          return chars == null || chars.Length == 0
                 ? true
                 : value == null || value.Length == 0
                   ? false
                   : value.IndexOfAny (chars) > -1;
        }
    }
}
