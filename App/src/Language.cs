using System.Collections.Generic;

namespace solnevo
{
    /// <summary>
    /// The languages StringTable loads: each id maps to the code that names its files,
    /// Resource/Language/StringResources.&lt;code&gt;.xaml and License/EULA/EULA_&lt;code&gt;.rtf.
    /// KOR is the default and fallback language (its dictionary is written in plain English here).
    /// </summary>
    public static class Language
    {
        /// <summary>
        /// Int-backed language id, compared and stored as a plain int like the other id structs.
        /// </summary>
        public struct ID
        {
            public const int INVALID = -1;
            public const int KOR = 0;

            private int _value;
            public ID(int v) { _value = v; }
            public static implicit operator int(ID p) { return p._value; }
            public static implicit operator ID(int v) { return new ID(v); }

            /// <summary>
            /// Valid when MAP lists the id.
            /// </summary>
            public static bool valid(ID id) { return MAP.ContainsKey(id); }

            public override string ToString() { return MAP.TryGetValue(this, out string code) ? code : "Invalid"; }
        }

        public static readonly Dictionary<ID, string> MAP = new Dictionary<ID, string>
        {
            { ID.KOR, "ko-KR" },
        };
    }

    /// <summary>
    /// LANGUAGE_SET names the same ids as Language.ID (StringTable.LanguageID is compared with it).
    /// </summary>
    public struct LANGUAGE_SET
    {
        public const int KOREAN = Language.ID.KOR;
    }
}
