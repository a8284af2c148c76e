namespace sdk {
/// <summary>
/// A native parameter struct whose buffers come from GCHandleManager: free() gives them back,
/// reset() frees and restores the defaults.
/// </summary>
public interface IGCHandleManagerFreeable {
    bool free();
    void reset();
}
}
