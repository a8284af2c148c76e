using System;

namespace solnevo
{
    /// <summary>
    /// Holds the data context's handle of one channel for the channel operations
    /// (Core.dataContextChannelOperation*) and gives it back on Dispose. PCh is zero when the data
    /// context has no such channel.
    /// </summary>
    public class ScopedDataContextChannel : IDisposable
    {
        private IntPtr _pch;

        public ScopedDataContextChannel(int channel)
        {
            _pch = Core.dataContextChannelOperationBegin(channel);
        }

        public IntPtr PCh => _pch;

        public void Dispose()
        {
            if (_pch != IntPtr.Zero)
            {
                Core.dataContextChannelOperationEnd(_pch);
                _pch = IntPtr.Zero;
            }
        }
    }
}
