using System;
using System.Globalization;

namespace CSCommon
{
    /// <summary>
    /// String helpers used to read numbers and patch text in resource scripts.
    /// </summary>
    public static class StringUtilities
    {
        /// <summary>
        /// Reads a number written in decimal or, with a 0x prefix, in hex. An empty text gives 0;
        /// any other text throws a FormatException.
        /// </summary>
        public static int GetValueFromString(string value)
        {
            string text = (value ?? string.Empty).Trim();
            if (text.Length == 0)
            {
                return 0;
            }

            if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                return HexStringToInt(text);
            }

            return int.Parse(text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reads a hex number, with or without its 0x prefix.
        /// </summary>
        public static int HexStringToInt(string value)
        {
            string text = value.Trim();
            if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                text = text.Substring(2);
            }

            return (int)uint.Parse(text, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// True when the text is not empty and holds only the digits 0 to 9.
        /// </summary>
        public static bool IsAllDigits(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }

            foreach (char c in value)
            {
                if (c < '0' || c > '9')
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// True when the text is not empty and holds only hex digits.
        /// </summary>
        public static bool IsAllHexDigits(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }

            foreach (char c in value)
            {
                if (!Uri.IsHexDigit(c))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Replaces the length characters of source that begin at start with replacement.
        /// </summary>
        public static string ReplaceStringByIndex(string source, string replacement, int start, int length)
        {
            return source.Remove(start, length).Insert(start, replacement);
        }

        /// <summary>
        /// Gives the text with its first letter in upper case.
        /// </summary>
        public static string CapitalizeFirstLetter(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            return char.ToUpperInvariant(value[0]) + value.Substring(1);
        }
    }
}
