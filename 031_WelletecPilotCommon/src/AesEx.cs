using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Welletec.Pilot.Common
{
    /// <summary>
    /// AES encryption of short secrets (passwords, access keys) that clients send to the server
    /// and the server keeps in its configuration. Every program must read what another wrote, so
    /// the key is one fixed key shared by all of them: it keeps the values out of plain sight, it
    /// is no protection against someone who has this code. The result is Base64 of a random
    /// 16-byte IV followed by the AES-CBC (PKCS7) cipher text of the UTF-8 bytes.
    /// </summary>
    public static class AesEx
    {
        /// <summary>
        /// Changing it makes every stored encrypted value unreadable.
        /// </summary>
        static readonly byte[] Key = SHA256.HashData(Encoding.UTF8.GetBytes("Welletec.Pilot.AesEx shared key"));

        const int IvLength = 16;

        /// <summary>
        /// A null input gives null; an empty string is encrypted like any other.
        /// </summary>
        public static string EncryptAes(this string plainText)
        {
            if (plainText == null)
                return null;

            using (var aes = Aes.Create())
            {
                aes.Key = Key;
                aes.GenerateIV();
                var cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(plainText), aes.IV, PaddingMode.PKCS7);
                var result = new byte[IvLength + cipher.Length];
                Buffer.BlockCopy(aes.IV, 0, result, 0, IvLength);
                Buffer.BlockCopy(cipher, 0, result, IvLength, cipher.Length);
                return Convert.ToBase64String(result);
            }
        }

        /// <summary>
        /// A null or empty input comes back unchanged, so a missing secret stays missing. A value
        /// that is not the output of EncryptAes throws CryptographicException.
        /// </summary>
        public static string DecryptAes(this string cipherText)
        {
            if (string.IsNullOrEmpty(cipherText))
                return cipherText;

            byte[] data;
            try
            {
                data = Convert.FromBase64String(cipherText);
            }
            catch (FormatException e)
            {
                throw new CryptographicException("The value is not an AES-encrypted string.", e);
            }

            if (data.Length < IvLength * 2 || (data.Length - IvLength) % IvLength != 0)
                throw new CryptographicException("The value is not an AES-encrypted string.");

            using (var aes = Aes.Create())
            {
                aes.Key = Key;
                var iv = new byte[IvLength];
                Buffer.BlockCopy(data, 0, iv, 0, IvLength);
                var plain = aes.DecryptCbc(new ReadOnlySpan<byte>(data, IvLength, data.Length - IvLength), iv, PaddingMode.PKCS7);
                return Encoding.UTF8.GetString(plain);
            }
        }
    }
}
