/*
 * Defines wrappers for HRESULT-style 32-bit codes and a table of Direct3D result codes built from
 * severity, facility and code fields. MAKE_HRESULT packs the fields, and MAKE_D3DHRESULT and
 * MAKE_D3DSTATUS fix the facility to _FACD3D, with severity 1 for errors and 0 for statuses.
 * D3DERR wraps an HRESULT, converts implicitly to and from int and HRESULT, and turns a value into
 * readable text through MAP. The extension methods let a raw uint code build the same values.
 */
using System.Collections.Generic;
using static sdk.CollectionExtension;
using static sdk.MathExtension;

namespace solnevo {
  /// <summary>
  /// Holds a raw int, with implicit conversions both ways so an SCODE can be used wherever an int
  /// is expected.
  /// </summary>
  public struct SCODE {
    public const int S_OK = 0;

    int _value;

    /// <summary>
    /// Severity goes in bit 31, facility from bit 16 and code in the low bits; nothing is masked,
    /// so a code above 0xFFFF spills into the facility bits.
    /// </summary>
    public static int MAKE_SCODE(uint sev, uint fac, uint code) {
      return (int)(((sev) << 31) | ((fac) << 16) | ((int)(code)));
    }

    public SCODE(int value) {
      _value = value;
    }

    public static implicit operator SCODE(int value) {
      return new SCODE(value);
    }

    public static implicit operator int(SCODE param) {
      return param._value;
    }
  }

  public struct HRESULT {
    public const int S_OK = 0;

    private int _value;

    /// <summary>
    /// Same packing as MAKE_SCODE. Example: sev 1, fac 0x876, code 2156 gives 0x80000000 |
    /// 0x08760000 | 0x86C = 0x8876086C, which is negative as an int.
    /// </summary>
    public static int MAKE_HRESULT(uint sev, uint fac, uint code) {
      return (int)(((sev) << 31) | ((fac) << 16) | ((int)(code)));
    }

    public HRESULT(int value) {
      _value = value;
    }

    public static implicit operator HRESULT(int value) {
      return new HRESULT(value);
    }

    public static implicit operator int(HRESULT param) {
      return param._value;
    }
  }

  public struct D3DERR {
    /// <summary>
    /// Facility field shared by every D3D error and status value below.
    /// </summary>
    public const uint _FACD3D = 0x876;

    public const int D3D_OK = 0; //D3D 성공

    /// <summary>
    /// These fields are static readonly rather than const because they come from a method call;
    /// they are initialised in declaration order before MAP can read them.
    /// </summary>
    public static readonly int D3DERR_WRONGTEXTUREFORMAT = MAKE_D3DHRESULT(2072);

    public static readonly int D3DERR_UNSUPPORTEDCOLOROPERATION =
        MAKE_D3DHRESULT(2073);

    public static readonly int D3DERR_UNSUPPORTEDCOLORARG = MAKE_D3DHRESULT(2074);

    public static readonly int D3DERR_UNSUPPORTEDALPHAOPERATION =
        MAKE_D3DHRESULT(2075);
    public static readonly int D3DERR_UNSUPPORTEDALPHAARG = MAKE_D3DHRESULT(2076);

    public static readonly int D3DERR_TOOMANYOPERATIONS = MAKE_D3DHRESULT(2077);

    public static readonly int D3DERR_CONFLICTINGTEXTUREFILTER =
        MAKE_D3DHRESULT(2078);
    public static readonly int D3DERR_UNSUPPORTEDFACTORVALUE = MAKE_D3DHRESULT(2079);

    public static readonly int D3DERR_CONFLICTINGRENDERSTATE = MAKE_D3DHRESULT(2081);

    public static readonly int D3DERR_UNSUPPORTEDTEXTUREFILTER =
        MAKE_D3DHRESULT(2082);

    public static readonly int D3DERR_CONFLICTINGTEXTUREPALETTE =
        MAKE_D3DHRESULT(2086);

    public static readonly int D3DERR_DRIVERINTERNALERROR = MAKE_D3DHRESULT(2087);

    public static readonly int D3DERR_NOTFOUND = MAKE_D3DHRESULT(2150);

    public static readonly int D3DERR_MOREDATA = MAKE_D3DHRESULT(2151);

    public static readonly int D3DERR_DEVICELOST = MAKE_D3DHRESULT(2152);

    public static readonly int D3DERR_DEVICENOTRESET = MAKE_D3DHRESULT(2153);

    public static readonly int D3DERR_NOTAVAILABLE = MAKE_D3DHRESULT(2154);

    public static readonly int D3DERR_OUTOFVIDEOMEMORY = MAKE_D3DHRESULT(380);

    public static readonly int D3DERR_INVALIDDEVICE = MAKE_D3DHRESULT(2155);

    public static readonly int D3DERR_INVALIDCALL = MAKE_D3DHRESULT(2156);

    public static readonly int D3DERR_DRIVERINVALIDCALL = MAKE_D3DHRESULT(2157);

    public static readonly int D3DERR_WASSTILLDRAWING = MAKE_D3DHRESULT(540);

    /// <summary>
    /// Built with MAKE_D3DSTATUS, so severity is 0 and the value stays positive, unlike the error
    /// codes.
    /// </summary>
    public static readonly int D3DOK_NOAUTOGEN = MAKE_D3DSTATUS(2159);

    public static readonly int D3DERR_DEVICEREMOVED = MAKE_D3DHRESULT(2160);

    public static readonly int S_NOT_RESIDENT = MAKE_D3DSTATUS(2165);

    public static readonly int S_RESIDENT_IN_SHARED_MEMORY = MAKE_D3DSTATUS(2166);

    public static readonly int S_PRESENT_MODE_CHANGED = MAKE_D3DSTATUS(2167);

    public static readonly int S_PRESENT_OCCLUDED = MAKE_D3DSTATUS(2168);

    public static readonly int D3DERR_DEVICEHUNG = MAKE_D3DHRESULT(2164);

    public static readonly int D3DERR_UNSUPPORTEDOVERLAY = MAKE_D3DHRESULT(2171);

    public static readonly int D3DERR_UNSUPPORTEDOVERLAYFORMAT =
        MAKE_D3DHRESULT(2172);

    public static readonly int D3DERR_CANNOTPROTECTCONTENT = MAKE_D3DHRESULT(2173);

    public static readonly int D3DERR_UNSUPPORTEDCRYPTO = MAKE_D3DHRESULT(2174);

    public static readonly int D3DERR_PRESENT_STATISTICS_DISJOINT =
        MAKE_D3DHRESULT(2180);

    public static int MAKE_D3DHRESULT(uint code) {
      return HRESULT.MAKE_HRESULT(1, _FACD3D, code);
    }

    public static int MAKE_D3DSTATUS(uint code) {
      return HRESULT.MAKE_HRESULT(0, _FACD3D, code);
    }

    /// <summary>
    /// A new dictionary is built on every read, so each access to MAP costs a full rebuild. A
    /// duplicate key in the initializer would throw when the getter runs, so each code added must
    /// be distinct.
    /// </summary>
    public static Dictionary<int, string> MAP {
      get {
        return new Dictionary<int, string>() {
          {0, "OK"}, //D3D 성공.
          {D3DERR_WRONGTEXTUREFORMAT, "Wrong Texture Format"},
          {D3DERR_UNSUPPORTEDCOLOROPERATION, "Unsupported Color Operation"},
          {D3DERR_UNSUPPORTEDCOLORARG, "Unsupported Color Argument"},
          {D3DERR_UNSUPPORTEDALPHAOPERATION, "Unsupported Alpha Operation"},
          {D3DERR_UNSUPPORTEDALPHAARG, "Unsupported Alpha Argument"},
          {D3DERR_TOOMANYOPERATIONS, "Too Many Operations"},
          {D3DERR_CONFLICTINGTEXTUREFILTER, "Conflicting Texture Filter"},
          {D3DERR_UNSUPPORTEDFACTORVALUE, "Unsupported Actor Value"},
          {D3DERR_CONFLICTINGRENDERSTATE, "Conflicting Render State"},
          {D3DERR_UNSUPPORTEDTEXTUREFILTER, "Unsupported Texture Filter"},
          {D3DERR_CONFLICTINGTEXTUREPALETTE, "Conflicting Texture Palette"},
          {D3DERR_DRIVERINTERNALERROR, "Driver Internal Error"},
          {D3DERR_NOTFOUND, "Not Found"},
          {D3DERR_MOREDATA, "More Data"},
          {D3DERR_DEVICELOST, "Device Lost"},
          {D3DERR_DEVICENOTRESET, "Device Not Reset"},
          {D3DERR_NOTAVAILABLE, "Not Available"},
          {D3DERR_OUTOFVIDEOMEMORY, "Out of Video Memory"},
          {D3DERR_INVALIDDEVICE, "Invalid Device"},
          {D3DERR_INVALIDCALL, "Invalid Call"},
          {D3DERR_DRIVERINVALIDCALL, "Driver Invalid Call"},
          {D3DERR_WASSTILLDRAWING, "Was Still Drawing"},
          {D3DOK_NOAUTOGEN, "No Auto Gen"},
          {D3DERR_DEVICEREMOVED, "Device Removed"},
          {S_NOT_RESIDENT, "Not Resident"},
          {S_RESIDENT_IN_SHARED_MEMORY, "Resident in Shared Memory"},
          {S_PRESENT_MODE_CHANGED, "Present Mode Changed"},
          {S_PRESENT_OCCLUDED, "Present Occluded"},
          {D3DERR_DEVICEHUNG, "Device Hung"},
          {D3DERR_UNSUPPORTEDOVERLAY, "Unsupported Overlay"},
          {D3DERR_UNSUPPORTEDOVERLAYFORMAT, "Unsupported Overlay Format"},
          {D3DERR_CANNOTPROTECTCONTENT, "Cannot Protect Content"},
          {D3DERR_UNSUPPORTEDCRYPTO, "Unsupported Crypto"},
          {D3DERR_PRESENT_STATISTICS_DISJOINT, "Present Statistics Disjoint"},
        };
      }
    }

    /// <summary>
    /// The only state of a D3DERR; every conversion operator reads or wraps this value.
    /// </summary>
    private HRESULT _hr;

    public D3DERR(HRESULT hr) {
      _hr = hr;
    }

    public static implicit operator int(D3DERR p) {
      return p._hr;
    }

    public static implicit operator HRESULT(D3DERR p) {
      return p._hr;
    }

    public static implicit operator D3DERR(HRESULT hr) {
      return new D3DERR(hr);
    }

    /// <summary>
    /// Lets a plain int such as D3D_OK or one of the table fields be assigned directly to a D3DERR.
    /// </summary>
    public static implicit operator D3DERR(int hr) {
      return new D3DERR((HRESULT)hr);
    }

    /// <summary>
    /// Reads MAP twice, once for the lookup test and once for the text, so two dictionaries are
    /// built per call. A code missing from the table prints its signed decimal value and its
    /// eight-digit uppercase hex form.
    /// </summary>
    public override string ToString() {
      if (MAP.contains(_hr) == false)
        return string.Format("Unknown Error {0}(0x{1:X8})", (int)_hr, ((int)_hr).toUInt32());
      return MAP.at(_hr);
    }
  }

  public static class D3DERR_EXTENSION {
    /// <summary>
    /// Lets a numeric code become an error value directly, e.g. 2156u.toD3DError() gives the same
    /// value as D3DERR_INVALIDCALL.
    /// </summary>
    public static int toD3DError(this uint code) {
      return D3DERR.MAKE_D3DHRESULT(code);
    }

    /// <summary>
    /// Status counterpart of toD3DError, with severity 0.
    /// </summary>
    public static int toD3DStatus(this uint code) {
      return D3DERR.MAKE_D3DSTATUS(code);
    }
  }
}
