/*
 * Provides the same handle and channel tracking as SamplerBase, plus one lazily built shared
 * instance per type argument T. That instance is reached through get() or Instance, which both
 * read the same Lazy. Unlike in SamplerBase, the dispose-time reset takes no lock. After disposal,
 * Instance keeps returning the same disposed object, because Lazy never rebuilds its value.
 */
using System;
using System.Runtime.InteropServices;

namespace sdk {
[ComVisible(false)]
public class SingletonSamplerBase<T> : DisposableBase where T : new() {

    public SingletonSamplerBase() {
        _handle = Const.INVALID_HANDLE;
        _channel = Const.INVALID_CHANNEL;
    }
    ~SingletonSamplerBase() {
        this.Dispose(false);
    }

    protected virtual void reset() {
        _handle = Const.INVALID_HANDLE;
        _channel = Const.INVALID_CHANNEL;
    }
    protected override void onDisposingUnmanaged(bool disposing) {
        this.reset();
    }

    //////////////////////////////////////

    public static T get() {
        return SingletonSamplerBase<T>._instance.Value;
    }
    public static T Instance {
        get { return SingletonSamplerBase<T>._instance.Value; }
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

    protected int _handle;
    protected int _channel;

    /// <summary>
    /// Passing true makes the Lazy thread-safe: concurrent first callers all receive the one object
    /// made by new T().
    /// </summary>
    private static readonly Lazy<T> _instance = new Lazy<T>(() => new T(), true);
}
}
