using System;

namespace sdk {
/// <summary>
/// One shared instance of T per process, made on the first get() (thread-safe).
/// </summary>
public class Singleton<T> where T : new() {
    public Singleton() {
    }

    public static T get() {
        return _instance.Value;
    }
    public static T getInstance() {
        return _instance.Value;
    }

    private static readonly Lazy<T> _instance = new Lazy<T>(() => new T(), true);
}
}
