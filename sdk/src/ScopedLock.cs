using System.Threading;

namespace sdk {
/// <summary>
/// Holds the monitor of the given object from construction until Dispose.
/// </summary>
public class ScopedLock : ScopedLockBase<object> {
    public ScopedLock(object l)
        : base(l) {
        Monitor.Enter(l, ref _taken);
    }

    protected override void onDisposingManaged(bool disposing) {
        if (_taken) {
            Monitor.Exit(_lock);
            _taken = false;
        }
        base.onDisposingManaged(disposing);
    }

    private bool _taken;
}
}
