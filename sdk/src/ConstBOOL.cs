namespace sdk {
/// <summary>
/// Native BOOL values for int-typed settings ((int)ConstBOOL.True == 1).
/// </summary>
public enum ConstBOOL {
    False = 0,
    True = 1,
}

/// <summary>
/// Named bool constants.
/// </summary>
public static class bool2 {
    public const bool True = true;
    public const bool False = false;
}
}
