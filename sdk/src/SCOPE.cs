using System;
using System.Runtime.InteropServices;

namespace sdk
{
    /// <summary>
    /// Native range between two spots, begin first (48 bytes: two SPOTs).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct SCOPE
    {
        public SPOT _begin;
        public SPOT _end;

        public SCOPE(SPOT begin, SPOT end)
        {
            _begin = begin;
            _end = end;
        }

        public static SCOPE create()
        {
            return new SCOPE(SPOT.create(), SPOT.create());
        }

        /// <summary>
        /// A null pointer yields an invalid scope.
        /// </summary>
        public static SCOPE from(IntPtr ptr)
        {
            if (ptr == IntPtr.Zero)
                return SCOPE.create();

            return Marshal.PtrToStructure<SCOPE>(ptr);
        }

        /// <summary>
        /// Both ends valid and the begin not after the end.
        /// </summary>
        public bool Valid
        {
            get { return _begin.Valid && _end.Valid && _begin <= _end; }
        }
    }
}
