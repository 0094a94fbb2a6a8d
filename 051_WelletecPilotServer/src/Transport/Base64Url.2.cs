using System;

namespace Welletec.Pilot.Server.Transport
{
    /// <summary>
    /// URL-safe Base64 whose last character is a digit giving how many '=' pads were stripped.
    /// </summary>
    internal static class Base64Url
    {
        /// <summary>
        /// Example: byte 0x01 gives "AQ==", stored as "AQ2"; three bytes need no padding and end in
        /// '0'. Empty input gives an empty string with no count digit.
        /// </summary>
        public static string Encode(byte[] input)
        {
            if (input == null)
                throw new ArgumentNullException(nameof(input));

            if (input.Length < 1)
                return string.Empty;

            string base64Str = Convert.ToBase64String(input);

            int endPos = base64Str.Length;
            while (endPos > 0)
            {
                if (base64Str[endPos - 1] != '=') // Find last non-padding char
                {
                    break; // Non-padding char found, stop
                }
                endPos--;
            }

            // Create array with exact length needed
            char[] base64UrlChars = new char[endPos + 1];

            // Copy encoded data and replace selected characters
            for (int iter = 0; iter < endPos; iter++)
            {
                char c = base64Str[iter];

                // '+' and '/' become '-' and '_'; every other character is copied unchanged.
                switch (c)
                {
                    case '+':
                        base64UrlChars[iter] = '-';
                        break;

                    case '/':
                        base64UrlChars[iter] = '_';
                        break;

                    case '=':
                        base64UrlChars[iter] = c;
                        break;

                    default:
                        base64UrlChars[iter] = c;
                        break;
                }
            }
            base64UrlChars[endPos] = (char)('0' + base64Str.Length - endPos); //Count of '=' characters equals to '0' + count.
                                                                              // 0 - is 48 in UTF8 char table.
                                                                              // Number of stripped '=' chars will be stored in last symbol of stream.
                                                                              // It always in range [0-3]
            return new string(base64UrlChars);
        }

        public static byte[] Decode(string input)
        {
            if (input == null)
                throw new ArgumentNullException(nameof(input));

            var len = input.Length;

            if (len < 1)
                return Array.Empty<byte>();

            // The last character is always read as the padding count, so input must have come from
            // Encode.
            int paddingCharsCount = input[len - 1] - '0'; // 48
            if (paddingCharsCount < 0 || paddingCharsCount > 10)
            {
                // Old-style encoded string;
                return null;
            }

            // Array with size = source length + stripped padding chars count;
            char[] base64Chars = new char[len - 1 + paddingCharsCount];

            // Copy encoded data and restore selected characters and append padding chars
            for (int iter = 0; iter < len - 1; iter++)
            {
                char c = input[iter];

                switch (c)
                {
                    case '-':
                        base64Chars[iter] = '+';
                        break;

                    case '_':
                        base64Chars[iter] = '/';
                        break;

                    default:
                        base64Chars[iter] = c;
                        break;
                }
            }

            // Appends one '=' per stripped pad so standard decoding can run.
            for (int iter = len - 1; iter < base64Chars.Length; iter++)
            {
                base64Chars[iter] = '=';
            }

            // Invalid characters or a wrong length make this throw FormatException.
            return Convert.FromBase64CharArray(base64Chars, 0, base64Chars.Length);
        }
    }
}
