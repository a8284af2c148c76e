/*
 * Wraps a PARAM_FISHEYEINFO value in a class that exposes its fields as properties. The integer
 * flags are presented as bools and the narrow numeric fields as int. Implicit conversions in both
 * directions let the wrapper and the raw parameter be used interchangeably.
 */
using System;

namespace sdk {
public class FishEyeInfo
{
    PARAM_FISHEYEINFO _fei;

    public FishEyeInfo()
    {
        _fei = PARAM_FISHEYEINFO.create();
    }

    public FishEyeInfo( ref PARAM_FISHEYEINFO param )
    {
        _fei = param ;
    }

    /// <summary>
    /// Setting writes 1 or 0, and reading reports true for whatever BOOL.IsFalse does not treat as
    /// false.
    /// </summary>
    public bool Has
    {
        get { return !BOOL.IsFalse( _fei._has ); }
        set { _fei._has = value ? 1 : 0; }
    }

    /// <summary>
    /// The setter casts to byte, so in the default unchecked context an out-of-range int is
    /// truncated: 300 is stored as 44 (300 - 256).
    /// </summary>
    public int Mount
    {
        get { return _fei._mount; }
        set { _fei._mount = (byte)value; }
    }

    public int Lens
    {
        get { return _fei._lens; }
        set { _fei._lens = (byte)value; }
    }

    /// <summary>
    /// The cast to short truncates the same way: 70000 is stored as 4464 (70000 - 65536).
    /// </summary>
    public int LensFoV
    {
        get { return _fei._lensFoV; }
        set { _fei._lensFoV = (short)value; }
    }

    public UInt32 CenterX
    {
        get { return _fei._centerX; }
        set { _fei._centerX = value; }
    }

    public UInt32 CenterY
    {
        get { return _fei._centerY; }
        set { _fei._centerY = value; }
    }

    public UInt32 RadiusX
    {
        get { return _fei._radiusX; }
        set { _fei._radiusX = value; }
    }

    public UInt32 RadiusY
    {
        get { return _fei._radiusY; }
        set { _fei._radiusY = value; }
    }

    public bool ROIs
    {
        get { return !BOOL.IsFalse( _fei._ROIs ); }
        set { _fei._ROIs = value ? 1 : 0; }
    }

    public static implicit operator PARAM_FISHEYEINFO( FishEyeInfo fei ) { return fei._fei ; }
    public static implicit operator FishEyeInfo( PARAM_FISHEYEINFO param ) { return new FishEyeInfo( ref param ) ; }
}

}
