/*
 * Declares entry points of the native foundation library as static P/Invoke methods for three time
 * representations: a TIME struct, a long local-time value and a TIME64 that also carries
 * milliseconds. Each of the three groups follows the same pattern. It converts from calendar
 * fields and back, reads single fields, returns an invalid sentinel and tests validity, and adds
 * or subtracts TIME_SPAN values. TIME64 adds UInt64 encodings and a comparison, and TICK.diff is a
 * managed entry point over the tick call. ComVisible(false) keeps the class hidden from COM.
 */
using System;
using System.Runtime.InteropServices;

namespace sdk {
/// <summary>
/// taldetec foundation wrapper class.
/// </summary>
/// @snippet fnd_tcts.cs Time
[ComVisible( false )]
public class Foundation
{
    //TIME.
    #region TIME.
    [DllImport("taldetecFoundationWin64.dll")]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool foundation_timeToTaldetecTime( int year, int month, int day, int hour, int min, int sec, ref TIME it );

    /// <summary>
    /// MarshalAs U1 makes the runtime read the bool return as a single byte rather than the default
    /// four-byte Win32 BOOL. The calendar fields come back through the ref parameters.
    /// </summary>
    [DllImport("taldetecFoundationWin64.dll")]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool foundation_taldetecTimeToTime(ref TIME it, ref int year, ref int month, ref int day, ref int hour, ref int min, ref int sec);

    /// <summary>
    /// TIME is passed by ref, so the struct reaches native code as a pointer. The single-field
    /// getters here and below take it the same way, even though each returns only one component.
    /// </summary>
    [DllImport("taldetecFoundationWin64.dll")]
    public static extern int foundation_taldetecTimeYear( ref TIME it );

    [DllImport("taldetecFoundationWin64.dll")]
    public static extern int foundation_taldetecTimeMonth( ref TIME it );

    [DllImport("taldetecFoundationWin64.dll")]
    public static extern int foundation_taldetecTimeDay( ref TIME it );

    [DllImport("taldetecFoundationWin64.dll")]
    public static extern int foundation_taldetecTimeHour( ref TIME it );

    [DllImport("taldetecFoundationWin64.dll")]
    public static extern int foundation_taldetecTimeMinute( ref TIME it );

    [DllImport("taldetecFoundationWin64.dll")]
    public static extern int foundation_taldetecTimeSecond( ref TIME it );

    /// <summary>
    /// The returned TIME is a sentinel. Test it with foundation_isValidTaldetecTime rather than
    /// comparing fields.
    /// </summary>
    [DllImport("taldetecFoundationWin64.dll")]
    public static extern TIME foundation_getInvalidTaldetecTime();

    [DllImport("taldetecFoundationWin64.dll")]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool foundation_isValidTaldetecTime( ref TIME time );

    /// <summary>
    /// Both operands go by ref and the difference comes back by value as a TIME_SPAN. The add and
    /// subtract calls below take such a span to move a TIME forward or back.
    /// </summary>
    [DllImport("taldetecFoundationWin64.dll")]
    public static extern TIME_SPAN foundation_subTaldetecTime( ref TIME lhs, ref TIME rhs );

    [DllImport("taldetecFoundationWin64.dll")]
    public static extern TIME foundation_addTimeSpanToTaldetecTime( ref TIME lhs, ref TIME_SPAN rhs );

    [DllImport("taldetecFoundationWin64.dll")]
    public static extern TIME foundation_subTimeSpanToTaldetecTime( ref TIME lhs, ref TIME_SPAN rhs );

	/// <summary>
	/// The local-time family carries the instant as a plain long passed by value. The only ref here
	/// is lt, into which the converted value is written.
	/// </summary>
	[DllImport("taldetecFoundationWin64.dll")]
	[return: MarshalAs(UnmanagedType.U1)]
	public static extern bool foundation_timeToLocalTime(int year, int month, int day, int hour, int min, int sec, ref long lt);

	[DllImport("taldetecFoundationWin64.dll")]
	[return: MarshalAs(UnmanagedType.U1)]
	public static extern bool foundation_localTimeToTime(long lt, ref int year, ref int month, ref int day, ref int hour, ref int min, ref int sec);

	[DllImport("taldetecFoundationWin64.dll")]
	public static extern int foundation_localTimeYear(long lt);

	[DllImport("taldetecFoundationWin64.dll")]
	public static extern int foundation_localTimeMonth(long lt);

	[DllImport("taldetecFoundationWin64.dll")]
	public static extern int foundation_localTimeDay(long lt);

	[DllImport("taldetecFoundationWin64.dll")]
	public static extern int foundation_localTimeHour(long lt);

	[DllImport("taldetecFoundationWin64.dll")]
	public static extern int foundation_localTimeMinute(long lt);

	[DllImport("taldetecFoundationWin64.dll")]
	public static extern int foundation_localTimeSecond(long lt);

	/// <summary>
	/// Local time has its own sentinel, separate from the TIME one, paired with
	/// foundation_isValidLocalTime below.
	/// </summary>
	[DllImport("taldetecFoundationWin64.dll")]
	public static extern long foundation_getInvalidLocalTime();

	[DllImport("taldetecFoundationWin64.dll")]
	[return: MarshalAs(UnmanagedType.U1)]
	public static extern bool foundation_isValidLocalTime(long lt);

	/// <summary>
	/// Subtracting two local times yields the same TIME_SPAN type used by the TIME and TIME64
	/// arithmetic, so a span from one family can be passed to another's add or subtract call.
	/// </summary>
	[DllImport("taldetecFoundationWin64.dll")]
	public static extern TIME_SPAN foundation_subLocalTime(long lhs, long rhs);

	[DllImport("taldetecFoundationWin64.dll")]
	public static extern long foundation_addTimeSpanToLocalTime(long lhs, ref TIME_SPAN rhs);

	[DllImport("taldetecFoundationWin64.dll")]
	public static extern long foundation_subTimeSpanToLocalTime(long lhs, ref TIME_SPAN rhs);

    /// <summary>
    /// Takes and returns UInt32 ticks. TICK.diff below forwards its two arguments here in the same
    /// order.
    /// </summary>
    [DllImport("taldetecFoundationWin64.dll")]
    public static extern UInt32 foundation_diffTick(UInt32 priorTick, UInt32 tick);

    /// <summary>
    /// TIME64 has two UInt64 encodings. One is plain, produced by foundation_taldetecTime64ToUInt64
    /// and read here. The other is ordered, with its own pair of calls just below. Decode each
    /// value with the call that matches the encoder that produced it.
    /// </summary>
    [DllImport("taldetecFoundationWin64.dll")]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool foundation_taldetecTime64FromUInt64(UInt64 value, ref TIME64 param);

    [DllImport("taldetecFoundationWin64.dll")]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool foundation_taldetecTime64FromOrderedUInt64(UInt64 value, ref TIME64 param);

    [DllImport("taldetecFoundationWin64.dll")]
    public static extern UInt64 foundation_taldetecTime64ToOrderedUInt64(ref TIME64 param);

    [DllImport("taldetecFoundationWin64.dll")]
    public static extern TIME64 foundation_getInvalidTaldetecTime64();

    /// <summary>
    /// Extends the six calendar fields of the TIME conversion with a millisecond argument, and the
    /// result is written into it.
    /// </summary>
    [DllImport("taldetecFoundationWin64.dll")]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool foundation_timeToTaldetecTime64(int year, int month, int day, int hour, int minute, int second, int milliSecond, ref TIME64 it);

    [DllImport("taldetecFoundationWin64.dll")]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool foundation_taldetecTime64ToTime(ref TIME64 it, ref int year, ref int month, ref int day, ref int hour, ref int minute, ref int second, ref int milliSecond);

    [DllImport("taldetecFoundationWin64.dll")]
    public static extern int foundation_taldetecTime64Year(ref TIME64 it);

    [DllImport("taldetecFoundationWin64.dll")]
    public static extern int foundation_taldetecTime64Month(ref TIME64 it);

    [DllImport("taldetecFoundationWin64.dll")]
    public static extern int foundation_taldetecTime64Day(ref TIME64 it);

    [DllImport("taldetecFoundationWin64.dll")]
    public static extern int foundation_taldetecTime64Hour(ref TIME64 it);

    [DllImport("taldetecFoundationWin64.dll")]
    public static extern int foundation_taldetecTime64Minute(ref TIME64 it);

    [DllImport("taldetecFoundationWin64.dll")]
    public static extern int foundation_taldetecTime64Second(ref TIME64 it);

    [DllImport("taldetecFoundationWin64.dll")]
    public static extern int foundation_taldetecTime64MilliSecond(ref TIME64 it);

    /// <summary>
    /// The TIME64 sentinel comes from foundation_getInvalidTaldetecTime64, and validity is tested
    /// here rather than by comparing fields.
    /// </summary>
    [DllImport("taldetecFoundationWin64.dll")]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool foundation_taldetecTime64IsValid(ref TIME64 time);

    [DllImport("taldetecFoundationWin64.dll")]
    public static extern TIME_SPAN foundation_subTaldetecTime64(ref TIME64 lhs, ref TIME64 rhs);

    [DllImport("taldetecFoundationWin64.dll")]
    public static extern TIME64 foundation_addTimeSpanToTaldetecTime64(ref TIME64 lhs, ref TIME_SPAN rhs);

    [DllImport("taldetecFoundationWin64.dll")]
    public static extern TIME64 foundation_subTimeSpanToTaldetecTime64(ref TIME64 lhs, ref TIME_SPAN rhs);

    [DllImport("taldetecFoundationWin64.dll")]
    public static extern UInt64 foundation_taldetecTime64ToUInt64(ref TIME64 it);

    /// <summary>
    /// Returns the outcome of comparing two TIME64 values as an int, not a bool.
    /// </summary>
    [DllImport("taldetecFoundationWin64.dll")]
    public static extern int foundation_compareTaldetecTime64(ref TIME64 lhs, ref TIME64 rhs);
    #endregion
}

/// <summary>
/// tick.
/// </summary>
/// @snippet fnd_tcts.cs Tick
public struct TICK
{
    /// <summary>
    /// 두 틱값의 차이를 반환합니다.
    /// </summary>
    /// \return 두 틱값의 차이를 반환합니다 ( priorTick - tick ).
    /// @snippet fnd_tcts.cs Tick.diff
    public static UInt32 diff(UInt32 priorTick, UInt32 tick)
    {
      // Both ticks are forwarded unchanged, so the result is whatever the native call computes for
      // them.
      return Foundation.foundation_diffTick(priorTick, tick);
    }
}
}
