using System;
using System.Collections.Generic;

using sdk;

namespace solnevo
{
    public static class ScopeListExtension
    {
        /// <summary>
        /// Appends the count SCOPEs at p (the list PK_CALLBACK_FN_ON_SELECT_SCOPE hands over) to list
        /// and returns it.
        /// </summary>
        public static List<SCOPE> toList(this IntPtr p, int count, List<SCOPE> list)
        {
            PointerExtension.from<SCOPE, SCOPE>(list, p, count, s => s);
            return list;
        }
    }
}
