using System.Linq;
using System.Text;

namespace sdk {
public class StringConvert
{
    public static sbyte[] utf8(string content)
    {
        // On .NET Framework, Encoding.Default is the system ANSI code page.
        return (sbyte[])Encoding.UTF8.GetBytes(content).Cast<sbyte>();
    }
}
}
