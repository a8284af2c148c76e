/*
 * Encodes a string as UTF-8, then casts the bytes to signed bytes.
 */
using System.Linq;
using System.Text;

namespace sdk {
public class StringConvert
{
    public static sbyte[] utf8(string content)
    {
        return (sbyte[])Encoding.UTF8.GetBytes(content).Cast<sbyte>();
    }
}
}
