/*
 * Normalises signature bytes to Base64 text bytes for AttachedSignature.ToDer: PEM is unwrapped,
 * text that already looks like Base64 passes through unchanged, and anything else is
 * Base64-encoded.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using Org.BouncyCastle.Utilities.Encoders;

namespace Welletec.Pilot.Common.Signatures
{
    public static class SignatureEncoding
    {
        private static readonly Regex Base64Regex =
            new Regex(@"^(?:[A-Za-z0-9+/]{4})*(?:[A-Za-z0-9+/]{2}==|[A-Za-z0-9+/]{3}=)?$", RegexOptions.Compiled);

        private static readonly Regex PemBeginRegex =
            new Regex(@"-----BEGIN ([A-Z0-9\s]+)-----", RegexOptions.Compiled);

        private static readonly Regex PemEndRegex =
            new Regex(@"-----END ([A-Z0-9\s]+)-----", RegexOptions.Compiled);

        public static byte[] ToBase64(byte[] bytesBuffer)
        {
            // Line breaks are removed first, so wrapped Base64 and PEM bodies match the
            // single-line patterns.
            var text = Encoding.Default.GetString(bytesBuffer).Replace("\r\n", "").Replace("\n", "").Replace("\r", "");

            // PEM is checked before Base64, because the header and footer lines keep PEM text from
            // matching Base64Regex.
            if (PemEndRegex.IsMatch(text))
            {
                return ConvertPemToBase64ArrayBuffer(text);
            }
            else if (Base64Regex.IsMatch(text))
            {
                return bytesBuffer;
            }

            return Base64.Encode(bytesBuffer);
        }

        private static byte[] ConvertPemToBase64ArrayBuffer(string pemString)
        {
            // The body is the trimmed text between the first BEGIN line and the first END line;
            // the result is null when END comes before the end of BEGIN.
            var beginMatch = PemBeginRegex.Match(pemString);
            var offset = beginMatch.Index + beginMatch.Length;
            if (offset < 0)
                return null;

            var endMatch = PemEndRegex.Match(pemString);
            var sliceLength = endMatch.Index - offset;
            if (sliceLength < 0)
                return null;

            var pemSlice = pemString.Substring(offset, sliceLength).Trim();
            return Encoding.Default.GetBytes(pemSlice);
        }
    }
}
