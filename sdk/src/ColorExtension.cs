using System;
using System.Collections.Generic;
using System.Linq;

namespace sdk
{
    public static class ColorExtension
    {
        private static readonly Random _random = new Random();

        /// <summary>
        /// Sets color to an opaque random colour that differs in R, G or B from every colour in
        /// used (null entries are skipped) and returns the same instance.
        /// </summary>
        public static Color random(this Color color, IEnumerable<Color> used = null)
        {
            var taken = new HashSet<int>((used ?? Enumerable.Empty<Color>())
                .Where(c => c != null).Select(c => (c.R << 16) | (c.G << 8) | c.B));
            int rgb;
            lock (_random)
            {
                do { rgb = _random.Next(0x1000000); } while (taken.Contains(rgb));
            }
            color.A = 255;
            color.R = (rgb >> 16) & 0xFF;
            color.G = (rgb >> 8) & 0xFF;
            color.B = rgb & 0xFF;
            return color;
        }
    }
}
