namespace sdk {
/// <summary>
/// Named opaque colors; each read gives a new Color.
/// </summary>
public static class Colors {
    public static Color Black { get { return new Color(255, 0, 0, 0); } }
    public static Color White { get { return new Color(255, 255, 255, 255); } }
}
}
