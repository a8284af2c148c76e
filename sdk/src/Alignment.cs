using System;

namespace sdk
{
    /// <summary>
    /// Rounds addresses and sizes up to multiples of a boundary; the mask arithmetic requires the
    /// boundary to be a power of two.
    /// </summary>
    public static class Alignment
    {
        #region Constant

        public const int ALIGN_SIZE_32    = 32;
        public const int ALIGN_SIZE_64    = 64;
        public const int ALIGN_SIZE_128   = 128;
        public const int ALIGN_SIZE_256   = 256;
        public const int ALIGN_SIZE_512   = 512;
        public const int ALIGN_SIZE_16K   = 16 * 1024;
        public const int ALIGN_SIZE_DEFAULT = ALIGN_SIZE_32;

        #endregion

        #region Extension Methods

        /// <summary>
        ///   Tests whether pointer <paramref name="p"/> is aligned according to alignment size <paramref name="alignSize"/>.
        /// </summary>
        /// <param name="p">
        ///   IntPtr to be tested.
        /// </param>
        /// <param name="alignSize">
        ///   The alignment size which default is <paramref name="ALIGN_SIZE_32"/>.
        /// </param>
        /// <returns>
        ///   <c>true</c> aligned; otherwise, <c>false</c> not aligned.
        /// </returns>
        public static bool aligned(this IntPtr p, uint alignSize = ALIGN_SIZE_32)
        {
            return aligned(p.toUInt64(), (ulong)alignSize);
        }

        /// <summary>
        ///   Tests whether pointer <paramref name="p"/> is aligned according to alignment size <paramref name="alignSize"/>.
        /// </summary>
        /// <param name="p">
        ///   IntPtr to be tested.
        /// </param>
        /// <param name="alignSize">
        ///   The alignment size which default is <paramref name="ALIGN_SIZE_32"/>.
        /// </param>
        /// <returns>
        ///   <c>true</c> aligned; otherwise, <c>false</c> not aligned.
        /// </returns>
        public static bool aligned(this IntPtr p, ulong alignSize = ALIGN_SIZE_32)
        {
            return aligned(p.toUInt64(), alignSize);
        }

        /// <summary>
        ///   Tests whether pointer <paramref name="value"/> is aligned according to alignment size <paramref name="alignSize"/>.
        /// </summary>
        /// <param name="value">
        ///   Value to be tested.
        /// </param>
        /// <param name="alignSize">
        ///   The alignment size which default is <paramref name="ALIGN_SIZE_32"/>.
        /// </param>
        /// <returns>
        ///   <c>true</c> aligned; otherwise, <c>false</c> not aligned.
        /// </returns>
        public static bool aligned(this ulong value, ulong alignSize = ALIGN_SIZE_32)
        {
            // Uses modulo, so it accepts any non-zero size, unlike align; a zero size throws
            // DivideByZeroException.
            return value % alignSize == 0;
        }

        /// <summary>
        ///   Aligns the specified pointer <paramref name="p"/> to a memory boundary specified by the alignment size <paramref name="alignSize"/>.
        /// </summary>
        /// <param name="p">
        ///   IntPtr to be aligned.
        /// </param>
        /// <param name="alignSize">
        ///   The alignment size which default is <paramref name="ALIGN_SIZE_32"/>.
        /// </param>
        /// <returns>
        ///   IntPtr after aligning.
        /// </returns>
        public static IntPtr align(this IntPtr p, uint alignSize = ALIGN_SIZE_32)
        {
            return align(p, (ulong)alignSize);
        }

        /// <summary>
        ///   Aligns the specified pointer <paramref name="p"/> to a memory boundary specified by the alignment size <paramref name="alignSize"/>.
        /// </summary>
        /// <param name="p">
        ///   IntPtr to be aligned.
        /// </param>
        /// <param name="alignSize">
        ///   The alignment size which default is <paramref name="ALIGN_SIZE_32"/>.
        /// </param>
        /// <returns>
        ///   IntPtr after aligning.
        /// </returns>
        public static IntPtr align(this IntPtr p, ulong alignSize = ALIGN_SIZE_32)
        {
            // Rounds up: 0x1001 with size 32 gives 0x1020; an already aligned address is
            // unchanged. Addresses within alignSize-1 of the top wrap to zero.
            return ((p.toUInt64() + (alignSize - 1)) & ~(alignSize - 1)).toIntPtr();
        }

        /// <summary>
        ///   Returns the offset needed to achieve alignment according to alignment size <paramref name="alignSize"/>.
        /// </summary>
        /// <param name="p">
        ///   IntPtr to be examined.
        /// </param>
        /// <param name="alignSize">
        ///   The alignment size which default is <paramref name="ALIGN_SIZE_32"/>.
        /// </param>
        /// <returns>
        ///   The offset needed to achieve alignment.
        /// </returns>
        public static uint alignedOffset(this IntPtr p, uint alignSize = ALIGN_SIZE_32)
        {
            // The result is narrowed to uint, which is enough for offsets smaller than any uint
            // alignment size.
            return (uint)(p.alignedOffset((ulong)alignSize));
        }

        /// <summary>
        ///   Returns the offset needed to achieve alignment according to alignment size <paramref name="alignSize"/>.
        /// </summary>
        /// <param name="p">
        ///   IntPtr to be examined.
        /// </param>
        /// <param name="alignSize">
        ///   The alignment size which default is <paramref name="ALIGN_SIZE_32"/>.
        /// </param>
        /// <returns>
        ///   The offset needed to achieve alignment.
        /// </returns>
        public static ulong alignedOffset(this IntPtr p, ulong alignSize = ALIGN_SIZE_32)
        {
            // Distance from p up to its aligned address, from 0 to alignSize-1; 0x1001 with size
            // 32 gives 31.
            return ((ulong)((IntPtr)(p.align(alignSize))).ToInt64()) - ((ulong)p.ToInt64());
        }

        /// <summary>
        ///   Aligns the specified <paramref name="value"/> to a memory boundary specified by the alignment size <paramref name="alignSize"/>.
        /// </summary>
        /// <param name="value">
        ///   Value to be aligned.
        /// </param>
        /// <param name="alignSize">
        ///   The alignment size which default is <paramref name="ALIGN_SIZE_32"/>.
        /// </param>
        /// <returns>
        ///   Value after aligning.
        /// </returns>
        public static int align(this int value, int alignSize = ALIGN_SIZE_32)
        {
            // Goes through uint, so a negative value is treated as a large unsigned number and the
            // result may wrap.
            return (int)((uint)value).align((uint)alignSize);
        }

        /// <summary>
        ///   Aligns the specified <paramref name="value"/> to a memory boundary specified by the alignment size <paramref name="alignSize"/>.
        /// </summary>
        /// <param name="value">
        ///   Value to be aligned.
        /// </param>
        /// <param name="alignSize">
        ///   The alignment size which default is <paramref name="ALIGN_SIZE_32"/>.
        /// </param>
        /// <returns>
        ///   Value after aligning.
        /// </returns>
        public static uint align(this uint value, uint alignSize = ALIGN_SIZE_32)
        {
            // Example: 100 with size 32 gives 128. With alignSize zero the mask is zero and the
            // result is always 0.
            return (value + (alignSize - 1)) & ~(alignSize - 1);
        }

        /// <summary>
        ///   Aligns the specified <paramref name="value"/> to a memory boundary specified by the alignment size <paramref name="alignSize"/>.
        /// </summary>
        /// <param name="value">
        ///   Value to be aligned.
        /// </param>
        /// <param name="alignSize">
        ///   The alignment size which default is <paramref name="ALIGN_SIZE_32"/>.
        /// </param>
        /// <returns>
        ///   Value after aligning.
        /// </returns>
        public static long align(this long value, long alignSize = ALIGN_SIZE_32)
        {
            // Routed through ulong, so negative values and negative sizes wrap the same way as the
            // int overload.
            return (long)((ulong)value).align((ulong)alignSize);
        }

        /// <summary>
        ///   Aligns the specified <paramref name="value"/> to a memory boundary specified by the alignment size <paramref name="alignSize"/>.
        /// </summary>
        /// <param name="value">
        ///   Value to be aligned.
        /// </param>
        /// <param name="alignSize">
        ///   The alignment size which default is <paramref name="ALIGN_SIZE_32"/>.
        /// </param>
        /// <returns>
        ///   Value after aligning.
        /// </returns>
        public static ulong align(this ulong value, ulong alignSize = ALIGN_SIZE_32)
        {
            return (value + (alignSize - 1)) & ~(alignSize - 1);
        }

        /// <summary>
        ///   Aligns the specified pointer <paramref name="value"/> to a memory boundary specified by the alignment size <paramref name="ALIGN_SIZE_16K"/>.
        /// </summary>
        /// <param name="value">
        ///   IntPtr to be aligned.
        /// </param>
        /// <returns>
        ///   IntPtr after aligning.
        /// </returns>
        public static IntPtr align16K(this IntPtr value)
        {
            return value.align(ALIGN_SIZE_16K);
        }

        /// <summary>
        ///   Aligns the specified <paramref name="value"/> to a memory boundary specified by the alignment size <paramref name="ALIGN_SIZE_16K"/>.
        /// </summary>
        /// <param name="value">
        ///   Value to be aligned.
        /// </param>
        /// <returns>
        ///   Value after aligning.
        /// </returns>
        public static uint align16K(this uint value)
        {
            return value.align(ALIGN_SIZE_16K);
        }

        /// <summary>
        ///   Aligns the specified <paramref name="value"/> to a memory boundary specified by the alignment size <paramref name="ALIGN_SIZE_16K"/>.
        /// </summary>
        /// <param name="value">
        ///   Value to be aligned.
        /// </param>
        /// <returns>
        ///   Value after aligning.
        /// </returns>
        public static ulong align16K(this ulong value)
        {
            return value.align(ALIGN_SIZE_16K);
        }

        /// <summary>
        ///   Returns the offset needed to achieve alignment according to alignment size <paramref name="ALIGN_SIZE_16K"/>.
        /// </summary>
        /// <param name="value">
        ///   IntPtr to be examined.
        /// </param>
        /// <returns>
        ///   The offset needed to achieve alignment.
        /// </returns>
        public static uint alignedOffset16K(this IntPtr value)
        {
            // The 16K boundary is passed as int and therefore selects the uint overload, returning
            // a uint offset.
            return value.alignedOffset(ALIGN_SIZE_16K);
        }

        /// <summary>
        ///   Aligns the specified size <paramref name="sz"/> to a memory boundary specified by the alignment size <paramref name="alignSize"/>.
        /// </summary>
        /// <param name="sz">
        ///   Size to be aligned.
        /// </param>
        /// <param name="alignSize">
        ///   The alignment size which default is <paramref name="ALIGN_SIZE_32"/>.
        /// </param>
        /// <returns>
        ///   Size after aligning.
        /// </returns>
        public static Size align(this Size sz, int alignSize = ALIGN_SIZE_32)
        {
            // A null or invalid size yields a new empty Size instead of an error.
            if (sz?.valid() != true)
                return new Size();
            // Each side is rounded up on its own: 1918 x 1078 with size 32 gives 1920 x 1088.
            return new Size(sz.Width.align(alignSize), sz.Height.align(alignSize));
        }

        #endregion
    }
}
