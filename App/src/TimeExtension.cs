using System;

namespace solnevo
{
    public static class TimeExtension
    {
        /// <summary>
        /// The time in a DateTime format, e.g. "yyyy.MM.dd-HH:mm:ss".
        /// </summary>
        public static string ToString(this sdk.Time time, string format)
        {
            return ((DateTime)time).ToString(format);
        }
    }
}
