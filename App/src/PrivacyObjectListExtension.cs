using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace solnevo
{
    public static class PrivacyObjectListExtension
    {
        private static readonly Regex DEFAULT_NAME = new Regex(@"^#\d+-(\d+)$");

        /// <summary>
        /// The highest number n among objects named by default ("#channel-n", as ObjectWindow
        /// proposes them); 0 when none is. The next default name takes n + 1.
        /// </summary>
        public static int findLastIndexOfDefaultName(this List<PrivacyObject> objects)
        {
            int last = 0;
            foreach (PrivacyObject obj in objects)
            {
                Match m = DEFAULT_NAME.Match(obj?.Name ?? "");
                if (m.Success && int.TryParse(m.Groups[1].Value, out int n) && n > last)
                {
                    last = n;
                }
            }
            return last;
        }
    }
}
