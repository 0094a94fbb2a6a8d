/*
 * Converts bytes to and from a URL-friendly Base64 form. '+' and '/' become '-' and '_', and
 * trailing '=' padding is stripped. One extra character, '0' plus the number of stripped '='
 * signs, is appended so that Decode can restore the padding before calling
 * Convert.FromBase64CharArray.
 */
using System;

namespace Welletec.Pilot.Server.Transport
{
    static class Base64Url
    {
        public static string Encode(byte[] input)
        {
            if (input == null) throw new ArgumentNullException("input");
            if (input.Length < 1) return string.Empty;

            var base64str = Convert.ToBase64String(input);
            int padding;

            // Despite its name, padding ends up as the length of the Base64 text without its
            // trailing '='; for one input byte, "AQ==" gives 2.
            for (padding = base64str.Length; padding > 0; padding--)
            {
                if (base64str[padding - 1] != '=') break;
            }

            var buffer = new char[padding + 1];
            // The count of removed '=' signs is stored as a digit character, so "AQ==" becomes
            // "AQ2".
            buffer[padding] = (char)(0x30 + base64str.Length - padding);
            for (int i = 0; i < padding; i++)
            {
                switch (base64str[i])
                {
                    case '+':
                        buffer[i] = '-';
                        break;
                    case '/':
                        buffer[i] = '_';
                        break;
                    case '=':
                        buffer[i] = base64str[i];
                        break;
                    default:
                        buffer[i] = base64str[i];
                        break;
                }
            }
            return new string(buffer);
        }

        public static byte[] Decode(string input)
        {
            if (input == null) throw new ArgumentNullException("input");

            int len = input.Length;
            if (len < 1) return Array.Empty<byte>();

            // Reads the padding count back from the last character; a character outside '0' to ':'
            // (0 to 10) makes the method return null rather than throw.
            int padding = input[len - 1] - 0x30;
            if (padding < 0 || padding > 10) return null;

            var buffer = new char[len - 1 + padding];
            for (int i = 0; i < len - 1; i++)
            {
                char c = input[i];
                switch (c)
                {
                    case '-': buffer[i] = '+'; break;
                    case '_': buffer[i] = '/'; break;
                    default: buffer[i] = c; break;
                }
            }
            for (int i = len - 1; i < buffer.Length; i++)
            {
                buffer[i] = '=';
            }

            return Convert.FromBase64CharArray(buffer, 0, buffer.Length);
        }
    }
}
