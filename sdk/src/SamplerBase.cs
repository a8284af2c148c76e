/*
 * A base for objects that track a native handle and channel as ints. Both start at the Const
 * invalid values and return to them on reset. The readiness properties report false once disposed,
 * and IsReady needs both values to pass the Valid checks.
 */
using System.Runtime.InteropServices;

namespace sdk {
[ComVisible(false)]
public class SamplerBase : DisposableBase {

    public SamplerBase() {
        _handle = Const.INVALID_HANDLE;
        _channel = Const.INVALID_CHANNEL;
    }
    /// <summary>
    /// Finalization goes through Dispose(false), the unmanaged path whose override below resets the
    /// fields.
    /// </summary>
    ~SamplerBase() {
        this.Dispose(false);
    }

    protected virtual void reset() {
        _handle = Const.INVALID_HANDLE;
        _channel = Const.INVALID_CHANNEL;
    }
    protected override void onDisposingUnmanaged(bool disposing) {
        // The reset runs under ScopedLock on _syncRoot, so overriding reset methods also execute
        // inside that lock.
        using(new ScopedLock(_syncRoot)) {
            this.reset();
        }
    }

    //////////////////////////////////////

    public bool HasValidHandle {
        get { return !this.IsDisposed && Valid.Handle(_handle); }
    }
    public bool HasValidChannel {
        get { return !this.IsDisposed && Valid.Channel(_channel); }
    }
    public virtual bool IsReady {
        get { return !this.IsDisposed && (Valid.Handle(_handle) && Valid.Channel(_channel)); }
    }
    public int Handle {
        get { return _handle; }
        set { _handle = value; }
    }
    public int Channel {
        get { return _channel; }
        set { _channel = value; }
    }

    //////////////////////////////////////

    // NOTE: beware of COM visibility

    // NOTE: using lock-sensitive data carefully
    //  NO CRITICAL SECTION FOR INCREASED SPEED

    //////////////////////////////////////

    protected int _handle;
    protected int _channel;
}
}
