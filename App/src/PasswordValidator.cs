using System;

namespace solnevo
{
    /// <summary>
    /// The clip password rule (string 328 describes it): 8 to 16 characters; at least minOfEach
    /// letters, digits and special characters; no character three times in a row; no three
    /// consecutive digits (123, 321), letters (abc, CBA) or shifted digit-row symbols (!@#, #@!).
    /// check reports the first rule broken, in that order; messageCode gives its string-table id.
    /// </summary>
    public static class PasswordValidator
    {
        public const int OK = 0;
        public const int LENGTH = 1;
        public const int COMPOUNDING = 2;
        public const int REPEAT = 3;
        public const int SEQUENCE_DECIMAL = 4;
        public const int SEQUENCE_CHARACTER = 5;
        public const int SEQUENCE_SPECIAL_CHARACTER = 6;

        public const int MIN_LENGTH = 8;
        public const int MAX_LENGTH = 16;

        /// <summary>
        /// The symbols over the digit row 1 to 0, in keyboard order.
        /// </summary>
        private const string SPECIAL_SEQUENCE = "!@#$%^&*()";

        public static Tuple<bool, int> check(string password, int minOfEach)
        {
            int code = OK;
            string pwd = password ?? "";

            if (pwd.Length < MIN_LENGTH || pwd.Length > MAX_LENGTH)
            {
                code = LENGTH;
            }
            else if (count(pwd, isLetter) < minOfEach || count(pwd, isDigit) < minOfEach || count(pwd, isSpecial) < minOfEach)
            {
                code = COMPOUNDING;
            }
            else if (hasRepeat(pwd))
            {
                code = REPEAT;
            }
            else if (hasSequence(pwd, c => isDigit(c) ? c - '0' : -1))
            {
                code = SEQUENCE_DECIMAL;
            }
            else if (hasSequence(pwd, c => isLetter(c) ? char.ToLowerInvariant(c) - 'a' : -1))
            {
                code = SEQUENCE_CHARACTER;
            }
            else if (hasSequence(pwd, c => SPECIAL_SEQUENCE.IndexOf(c)))
            {
                code = SEQUENCE_SPECIAL_CHARACTER;
            }

            return new Tuple<bool, int>(code == OK, code);
        }

        /// <summary>
        /// The string-table id of the message for a check result code; other codes give the rule's
        /// description.
        /// </summary>
        public static int messageCode(int code, int minOfEach)
        {
            switch (code)
            {
                case LENGTH: return STR.ERROR_PASSWORD_LENGTH_8_TO_16;
                case COMPOUNDING: return STR.ERROR_PASSWORD_COMPOUNDING;
                case REPEAT: return STR.ERROR_PASSWORD_REPEAT_CHARACTER;
                case SEQUENCE_DECIMAL: return STR.ERROR_PASSWORD_SEQUENCE_DECIMAL;
                case SEQUENCE_CHARACTER: return STR.ERROR_PASSWORD_SEQUENCE_CHARACTER;
                case SEQUENCE_SPECIAL_CHARACTER: return STR.ERROR_PASSWORD_SEQUENCE_SPECIAL_CHARACTER;
                default: return STR.ERROR_PASSWORD_RULE_1_0_TTA_DESC;
            }
        }

        private static bool isLetter(char c)
        {
            return (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z');
        }

        private static bool isDigit(char c)
        {
            return c >= '0' && c <= '9';
        }

        private static bool isSpecial(char c)
        {
            return !isLetter(c) && !isDigit(c) && !char.IsWhiteSpace(c);
        }

        private static int count(string s, Func<char, bool> pred)
        {
            int n = 0;
            foreach (char c in s)
            {
                if (pred(c)) n++;
            }
            return n;
        }

        private static bool hasRepeat(string s)
        {
            for (int i = 2; i < s.Length; i++)
            {
                if (s[i - 2] == s[i - 1] && s[i - 1] == s[i]) return true;
            }
            return false;
        }

        /// <summary>
        /// True when three characters in a row have keys (-1: not in the class) rising or falling by one.
        /// </summary>
        private static bool hasSequence(string s, Func<char, int> key)
        {
            for (int i = 2; i < s.Length; i++)
            {
                int a = key(s[i - 2]), b = key(s[i - 1]), c = key(s[i]);
                if (a >= 0 && b >= 0 && c >= 0 && Math.Abs(b - a) == 1 && c - b == b - a) return true;
            }
            return false;
        }
    }
}
