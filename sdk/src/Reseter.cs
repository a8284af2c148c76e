using System;

namespace sdk
{
    /// <summary>
    /// Holds a copy of a native struct and resets it (releasing what it holds) on Dispose.
    /// Since the struct is copied, set() takes the value again after a native call filled it.
    /// </summary>
    public class Reseter<T> : IDisposable where T : struct, IGCHandleManagerFreeable
    {
        private T _value;
        private bool _disposed;

        public Reseter(T value)
        {
            _value = value;
        }

        public void set(T value)
        {
            _value = value;
        }

        public void Dispose()
        {
            if (!_disposed)
            {
                _disposed = true;
                _value.reset();
            }
        }
    }
}
