/*
 * Provides a null-tolerant validity check and a list conversion for IndexRange.
 */
using System;
using System.Collections.Generic;


namespace sdk {
    //--------------------------------------------------------------------------------
    #region For Class IndexRange 
    //--------------------------------------------------------------------------------
    public static class IndexRangeExtension {
        #region Container Java List : Vector<E>
        public static bool valid(this IndexRange ir) {
            return null != ir ? ir.Valid : false;
        }

        public static List<Int32> toList(this IndexRange irng) {
            // A null or invalid range yields null, not an empty list; otherwise Begin and End go
            // to addRange with a null third argument.
            if (!irng.valid())
                return null;

            List<Int32> list = new List<Int32>();

            return list.addRange(irng.Begin, irng.End, null);
        }
        #endregion
    }
    #endregion
}
