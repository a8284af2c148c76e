using System.Text;

namespace sdk {
/// <summary>
/// Chainable lower-case forms of StringBuilder.Append/AppendFormat/Insert.
/// </summary>
public static class StringBuilderExtension {
    public static StringBuilder append(this StringBuilder sb, string s) {
        return sb.Append(s);
    }
    public static StringBuilder append(this StringBuilder sb, string format, params object[] args) {
        return sb.AppendFormat(format, args);
    }
    public static StringBuilder insert(this StringBuilder sb, int index, string s) {
        return sb.Insert(index, s);
    }
}
}
