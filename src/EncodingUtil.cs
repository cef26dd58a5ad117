/*
 * Converts resource encoding identifiers between three string forms: hex codes such as "0x03",
 * encoding function names such as "ISOLATIN1_EncString", and display names such as "UTF-8". Each
 * method is a static switch lookup, and most unrecognised input falls back to the UTF-16 entry
 * ("0xff", "UTF16_EncString" or "Unicode"). The pairs are not all exact inverses: "0xfa" goes to
 * the EUC_KR function, which maps back to "0xfe", while the display-name pair keeps "0xfa" as
 * "CP949".
 */
namespace ResourceCore
{
    using CSCommon;

    /// <summary>
    /// Utility Class for managing Encoding of Resources
    /// </summary>
    public class EncodingUtil
    {
        /// <summary>
        /// Gets the value of the encoding function given the encoding
        /// </summary>
        /// <param name="encoding">Hex value of the encoding (e.g. 0x03)</param>
        public static string GetEncodingFunctionFromValue(string encoding)
        {
            // A null code gets the same UTF-16 function as any unrecognised code.
            if (encoding == null)
                return "UTF16_EncString";

            // Normalising first lets " 0XFD " match "0xfd". Matching is still on exact text, so
            // "0x3" without the leading zero falls to the default.
            encoding = encoding.ToLower().Trim();

            switch (encoding)
            {
                case "0xff":
                    return "UTF16_EncString";
                case "0x03":
                    return "ISOLATIN1_EncString";
                case "0x02":
                    return "UTF8_EncString";
                // Two codes share one function here, and GetEncodingValueFromFunction maps that
                // function back only to "0xfe", so "0xfa" does not survive a round trip.
                case "0xfa":
                case "0xfe":
                    return "EUC_KR_EncString";
                case "0xfd":
                    return "SJIS_EncString";
                case "0xfc":
                    return "EUC_CN_EncString";
                default:
                    return "UTF16_EncString";
            }
        }

        /// <summary>
        /// Gets the value of the encoding based on encoding function.
        /// </summary>
        public static string GetEncodingValueFromFunction(string encodingFunc)
        {
            // Unlike an unknown name, which yields "0xff", null yields an empty string.
            if (encodingFunc == null)
                return string.Empty;

            // Only whitespace is removed and case is kept, so "utf8_encstring" is not matched and
            // returns "0xff".
            encodingFunc = encodingFunc.Trim();

            switch (encodingFunc)
            {
                case "UTF16_EncString":
                    return "0xff";
                case "ISOLATIN1_EncString":
                    return "0x03";
                case "UTF8_EncString":
                    return "0x02";
                case "EUC_KR_EncString":
                    return "0xfe";
                case "SJIS_EncString":
                    return "0xfd";
                case "EUC_CN_EncString":
                    return "0xfc";
                default:
                    return "0xff";

            }
        }

        /// <summary>
        /// Get the Encoding String from its value.
        /// </summary>
        public static string GetEncodingStringFromValue(string encodingVal)
        {
            //the case where False (0x0000) is passed as the encoding value, the default encoding
            //type is utf16
            string retEncoding = "Unicode";

            // The value is lowercased but not trimmed, so " 0x03" reaches the default and gives
            // "Unicode".
            switch (encodingVal.ToLower())
            {
                case "0xff":
                    retEncoding = "Unicode";
                    break;
                case "0x03":
                    retEncoding = "ISOLATIN1";
                    break;
                case "0x02":
                    retEncoding = "UTF-8";
                    break;
                case "0xfe":
                    retEncoding = "KSC5601";
                    break;
                case "0xfd":
                    retEncoding = "S-JIS";
                    break;
                case "0xfc":
                    retEncoding = "GB2312";
                    break;
                // CP949 keeps its own code in this pair: GetEncodingValueFromString("CP949")
                // returns "0xfa" again.
                case "0xfa":
                    retEncoding = "CP949";
                    break;
                default:
                    retEncoding = "Unicode";
                    break;
            }

            return retEncoding;
        }

        /// <summary>
        /// Get the encoding value from string  
        /// </summary>
        public static string GetEncodingValueFromString(string encodingString)
        {
            // Hex input is passed back unchanged, casing included, when every character after the
            // prefix is a hex digit. For example, "0X1A" returns "0X1A" and "0xZZ" returns "0xff".
            // A bare "0x" has length 2, skips this branch and reaches the switch default.
            if (encodingString.Length > 2 &&
                encodingString.StartsWith("0X", System.StringComparison.OrdinalIgnoreCase))
            {
                string value = encodingString.Substring(2);
                if (StringUtilities.IsAllHexDigits(value))
                {
                    return encodingString;
                }
                else
                {
                    return "0xff";
                }
            }

            // Display names must match exactly, including case, so "utf-8" returns "0xff".
            switch (encodingString)
            {
                case "Unicode":
                    return "0xff";
                case "ISOLATIN1":
                    return "0x03";
                case "UTF-8":
                    return "0x02";
                case "KSC5601":
                    return "0xfe";
                case "S-JIS":
                    return "0xfd";
                case "GB2312":
                    return "0xfc";
                case "CP949":
                    return "0xfa";
                default:
                    return "0xff";
            }
        }
    }
}
