using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace sdk
{
    /// <summary>
    /// Native list of scopes: _count elements of SCOPE laid out one after another at _scopes.
    /// A list built from managed scopes owns its buffer (free() or scoped() releases it); a list
    /// read with from() points into the library's memory and is only read.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct SCOPE_LIST : IGCHandleManagerFreeable
    {
        public uint _count;
        public IntPtr _scopes;      // SCOPE[_count]

        public SCOPE_LIST(List<Scope> scopes)
        {
            _count = (uint)(scopes?.Count ?? 0);
            _scopes = IntPtr.Zero;
            if (_count > 0)
            {
                int size = Marshal.SizeOf<SCOPE>();
                _scopes = Marshal.AllocHGlobal(size * (int)_count);
                for (int i = 0; i < (int)_count; i++)
                {
                    Marshal.StructureToPtr((SCOPE)scopes[i], _scopes + i * size, false);
                }
            }
        }

        public static SCOPE_LIST from(IntPtr ptr)
        {
            return ptr == IntPtr.Zero ? new SCOPE_LIST() : Marshal.PtrToStructure<SCOPE_LIST>(ptr);
        }

        public static explicit operator List<Scope>(SCOPE_LIST p)
        {
            var list = new List<Scope>();
            if (PointerExtension.valid(p._scopes))
                PointerExtension.from<SCOPE, Scope>(list, p._scopes, (int)p._count, (SCOPE s) => (Scope)s);
            return list;
        }

        #region IGCHandleManagerFreeable
        public bool free()
        {
            if (_scopes != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(_scopes);
                _scopes = IntPtr.Zero;
            }
            _count = 0;
            return true;
        }

        public void reset() { free(); }
        #endregion
    }

    static public class SCOPE_LIST_EXTENSION
    {
        static public ScopedNullable<SCOPE_LIST> @scoped(this ref SCOPE_LIST p)
        {
            return new ScopedNullable<SCOPE_LIST>(p);
        }
    }
}
