using System;


namespace sdk
{
    public static class MinMax
    {
        /// <returns><c>true</c>, if this value is equals to the comparand, <c>false</c> otherwise.</returns>
        /// <param name="value">Value.</param>
        /// <param name="comparand">Comparand.</param>
        /// <typeparam name="T">The 1st type parameter.</typeparam>
        public static bool equalsTo<T>(this T value, T comparand)
            where T : struct, IComparable<T>
        {
            // Uses CompareTo rather than ==, so T only needs IComparable<T>; a type whose
            // CompareTo returns 0 counts as equal even where Equals would say otherwise.
            return 0 == value.CompareTo(comparand);
        }

        /// <returns><c>true</c>, if this value is lesser than comparand, <c>false</c> otherwise.</returns>
        /// <param name="value">Value.</param>
        /// <param name="comparand">Comparand.</param>
        /// <typeparam name="T">The 1st type parameter.</typeparam>
        public static bool lesserThan<T>(this T value, T comparand)
            where T : struct, IComparable<T>
        {
            // Every ordering helper here tests only the sign of CompareTo, never the exact value,
            // so implementations that return any negative or positive number work.
            return value.CompareTo(comparand) < 0;
        }

        /// <returns><c>true</c>, if this value  is greater than comparand, <c>false</c> otherwise.</returns>
        /// <param name="value">Value.</param>
        /// <param name="comparand">Comparand.</param>
        /// <typeparam name="T">The 1st type parameter.</typeparam>
        public static bool greaterThan<T>(this T value, T comparand)
            where T : struct, IComparable<T>
        {
            return value.CompareTo(comparand) > 0;
        }

        /// <returns><c>true</c>, if this value is lesser than or equals to the comparand, <c>false</c> otherwise.</returns>
        /// <param name="value">Value.</param>
        /// <param name="comparand">Comparand.</param>
        /// <typeparam name="T">The 1st type parameter.</typeparam>
        public static bool lesserThanOrEqualsTo<T>(this T value, T comparand)
            where T : struct, IComparable<T>
        {
            // Ties count as true here, unlike lesserThan.
            return value.CompareTo(comparand) <= 0;
        }

        /// <returns><c>true</c>, if this value is greater than or equals to the comparand, <c>false</c> otherwise.</returns>
        /// <param name="value">Value.</param>
        /// <param name="comparand">Comparand.</param>
        /// <typeparam name="T">The 1st type parameter.</typeparam>
        public static bool greaterThanOrEqualsTo<T>(this T value, T comparand)
            where T : struct, IComparable<T>
        {
            // Ties count as true here, unlike greaterThan.
            return value.CompareTo(comparand) >= 0;
        }

        /// <returns> the comparand if this value is lesser than comparand, the this value if this value is greater than comparand,  among the <paramref name="min"/> and the <paramref name="max"/>.</returns>
        /// <param name="value">Value.</param>
        /// <param name="min">Minimum.</param>
        /// <param name="max">Max.</param>
        /// <typeparam name="T">The 1st type parameter.</typeparam>
        public static T clamp<T>(this T value, T min, T max)
            where T : struct, IComparable<T>
        {
            // Checks min before max, so when min > max every value below min yields min and every
            // other value yields max. Example: 5.clamp(1, 3) is 3, and 0.clamp(1, 3) is 1.
            return value.lesserThan(min) ? min : (value.greaterThan(max) ? max : value);
        }

        /// <returns>The comparand if this value is greater than comparand, this value if this value is lesser than comparand.</returns>
        /// <param name="value">Value.</param>
        /// <param name="comparand">Comparand.</param>
        /// <typeparam name="T">The 1st type parameter.</typeparam>
        public static T min<T>(this T value, T comparand)
            where T : struct, IComparable<T>
        {
            // On a tie the comparand is returned, which only matters when CompareTo treats
            // distinct values as equal.
            return value.lesserThan(comparand) ? value : comparand;
        }

        /// <returns>The comparand if this value is lesser than the comparand,  this value if this value is greater than comparand.</returns>
        /// <param name="value">Value.</param>
        /// <param name="comparand">Comparand.</param>
        /// <typeparam name="T">The 1st type parameter.</typeparam>
        public static T max<T>(this T value, T comparand)
            where T : struct, IComparable<T>
        {
            // On a tie the comparand is returned, the same rule as min.
            return value.greaterThan(comparand) ? value : comparand;
        }
    }
}
