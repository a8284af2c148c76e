using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace sdk
{
    /// <summary>
    /// Native list of recorded hours: _count TIMEHOUR elements laid out one after another at
    /// _timeHours.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct PARAMS_TIMEHOURLIST
    {
        public uint _count;
        public IntPtr _timeHours;   // TIMEHOUR[_count]

        public static PARAMS_TIMEHOURLIST from(IntPtr ptr)
        {
            return ptr == IntPtr.Zero ? new PARAMS_TIMEHOURLIST() : Marshal.PtrToStructure<PARAMS_TIMEHOURLIST>(ptr);
        }

        public static explicit operator List<StorageTimeHour>(PARAMS_TIMEHOURLIST p)
        {
            var list = new List<StorageTimeHour>();
            if (PointerExtension.valid(p._timeHours))
                PointerExtension.from<TIMEHOUR, StorageTimeHour>(list, p._timeHours, (int)p._count, (TIMEHOUR t) => (StorageTimeHour)t);
            return list;
        }
    }
}
