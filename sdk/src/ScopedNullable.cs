namespace sdk {
/// <summary>
/// Frees the buffers of the wrapped parameter struct when the scope ends (using block).
/// </summary>
public class ScopedNullable<T> : DisposableBase where T : struct, IGCHandleManagerFreeable {
    public ScopedNullable(T value) {
        _value = value;
    }

    protected override void onDisposingUnmanaged(bool disposing) {
        if (_value.HasValue) {
            T value = _value.Value;
            value.free();
            _value = null;
        }
    }

    private T? _value;
}
}
