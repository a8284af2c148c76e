/*
 * Wraps the SPOT struct (segment id, time, tick) in a reference type and hands ordering, equality
 * and hashing to that struct. Implicit conversions connect it to SPOT, PARAM_SPOT and Time, so it
 * can be passed wherever any of those is expected. Constructors that leave the segment or the tick
 * unspecified fill it with uint.MaxValue. == and Equals accept null, while CompareTo, < and >
 * throw ArgumentNullException.
 */
using System;


namespace sdk
{
public class Spot
        : ICloneable
        , IComparable
        , IComparable<Spot>
        , IEquatable<Spot>
{
    private SPOT _spot;
    /// <summary>
    /// One shared instance built by the parameterless constructor; its setters are public, so any
    /// change to it is seen by every user.
    /// </summary>
    static readonly public Spot Invalid = new Spot();

    public Spot()
    {
        _spot = SPOT.create();
    }

    public Spot(Time time)
    {
        // Both the segment and the tick are set to uint.MaxValue; only the time is given.
        _spot = new SPOT(uint.MaxValue, (ulong)time, uint.MaxValue);
    }

    public Spot(uint seg, Time t, uint tick)
    {
        _spot = new SPOT(seg, (ulong)t, tick);
    }
    public Spot(ref SPOT s)
    {
        this._spot = s;
    }
    public Spot(ref PARAM_SPOT ps)
    {
        _spot = (SPOT)ps;
    }
	public Spot(uint segmentId, Time time)
	{
        // The tick is set to uint.MaxValue.
        _spot = new SPOT(segmentId, (ulong)time, uint.MaxValue);
	}

    public uint SegmentId
    { 
        get { return _spot._segmentId; }
        set { _spot._segmentId = value; }
    }
    public uint Tick
    { 
        get { return _spot._tick; }
        set { _spot._tick = value; }
    }
    public Time Time
    {
        get { return (Time)_spot._time; }
        set { _spot._time = (ulong)value; }
    }

    public bool Valid
    {
	    get { return _spot.Valid; }
    }

    public static implicit operator SPOT(Spot spot)
    {
        return spot._spot;
    }
    public static implicit operator Spot(SPOT s)
    {
        return new Spot(ref s);
    }
    public static implicit operator PARAM_SPOT(Spot spot)
    {
        return (PARAM_SPOT)(spot._spot);
    }
    public static implicit operator Spot(PARAM_SPOT ps)
    {
        return new Spot(ref ps);
    }
    public static implicit operator Time(Spot spot)
    {
        // default(Spot) is null, so a null Spot maps to a null Time, and a null Time maps back to
        // a null Spot.
        return !object.ReferenceEquals(spot, default(Spot)) ? spot.Time : null;
    }
    public static implicit operator Spot(Time time)
    {
        return !object.ReferenceEquals(time, default(Time)) ? new Spot(time) : null;
    }
    public int CompareTo(Spot s)
    {
        if ((object)s == null) {
            throw new ArgumentNullException();
        }
        return _spot.CompareTo((SPOT)s);
    }

    public int CompareTo(object obj)
    {
        // A non-Spot argument throws InvalidCastException; a null argument reaches the typed
        // overload and throws ArgumentNullException.
        return this.CompareTo((Spot)obj);
    }

    public bool Equals(Spot s)
    {
        var result = ((object)s != null);
        if (result) {
            result = this._spot.Equals((SPOT)s);
        }
        return result;
    }
    public override bool Equals(object obj)
    {
        return obj is Spot && this.Equals((Spot)obj);
    }

    public object Clone()
    {
        return new Spot(ref this._spot);
    }
    public override int GetHashCode()
    {
        return _spot.GetHashCode();
    }

    public static bool operator <(Spot lhs, Spot rhs)
    {
        if ((object)lhs == null || (object)rhs == null) {
            throw new ArgumentNullException();
        }
        return (lhs._spot < (SPOT)rhs);
    }

    public static bool operator>(Spot lhs, Spot rhs)
    {
        if ((object)lhs == null || (object)rhs == null) {
            throw new ArgumentNullException();
        }
        return (lhs._spot > (SPOT)rhs);
    }

    public static bool operator >=(Spot lhs, Spot rhs)
    {
        return !(lhs._spot < (SPOT)rhs);
    }

    public static bool operator <=(Spot lhs, Spot rhs)
    {
        return !(lhs._spot > (SPOT)rhs);
    }

    public static bool operator ==(Spot lhs, Spot rhs)
    {
        var result = ((object)lhs != null) && ((object)rhs != null);
        if (result) {
            result = (lhs._spot == rhs._spot);
        } else {
            // Reached when at least one side is null, so the result is true only when both are.
            result = ((object)lhs == null) && ((object)rhs == null);
        }
        return result;
    }
    public static bool operator!=(Spot lhs, Spot rhs)
    {
        return !(lhs == rhs);
    }

    public override string ToString()
    {
        // Produces text such as "Seg.: 3 / Time: … / Tick: 7", with the time in whatever form
        // Time.ToString gives.
        return $"Seg.: {SegmentId} / Time: {Time} / Tick: {Tick}";
    }

};
}
