using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Welletec.Pilot.Common.DataProtection
{
    public static class SecureStringEx
    {
        /// <summary>
        /// The result is read-only. A null string gives null.
        /// </summary>
        public static SecureString ConvertToSecureString(this string value)
        {
            if (value == null)
                return null;

            var result = new SecureString();
            foreach (var c in value)
                result.AppendChar(c);
            result.MakeReadOnly();
            return result;
        }

        /// <summary>
        /// Copies the secret into an ordinary string, which stays in memory until it is
        /// collected. A null SecureString gives null.
        /// </summary>
        public static string ConvertToUnsecureString(this SecureString value)
        {
            if (value == null)
                return null;

            var pointer = IntPtr.Zero;
            try
            {
                pointer = Marshal.SecureStringToGlobalAllocUnicode(value);
                return Marshal.PtrToStringUni(pointer, value.Length);
            }
            finally
            {
                if (pointer != IntPtr.Zero)
                    Marshal.ZeroFreeGlobalAllocUnicode(pointer);
            }
        }

        public static bool IsNullOrEmpty(this SecureString value)
        {
            return value == null || value.Length == 0;
        }
    }
}
