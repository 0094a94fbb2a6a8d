/*
 * Wraps the shell AssocQueryString function to read association information for a ProgID or
 * extension under the open verb, returning an empty string whenever the lookup fails or throws.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;


namespace Welletec.Pilot.Client.FileAssociation
{
    public static class FileAssociation
    {
        [DllImport("Shlwapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern UInt32 AssocQueryString(Assocf flags, Assocstr str,
            string pszAssoc, string pszExtra,
            [Out] StringBuilder pszOut, ref UInt32 pcchOut);
        
        internal static string GetAppInfo(Assocf assocf, Assocstr assocStr, string progId)
        {
            return AssocQueryString(assocf, assocStr, progId);
        }

        /// <summary>
        /// Uses the two-call pattern. A call with a null buffer is expected to return 1 (S_FALSE)
        /// and set count to the needed length. A buffer of that size is then filled, and 0 (S_OK)
        /// is required.
        /// </summary>
        private static string AssocQueryString(Assocf assocf, Assocstr association, string pszAssoc)
        {
            try
            {
                UInt32 count = 0;

                if (1 != AssocQueryString(assocf, association, pszAssoc, "open", null, ref count))
                    return string.Empty;

                var sb = new StringBuilder((int)count);
                if (0 != AssocQueryString(assocf, association, pszAssoc, "open", sb, ref count))
                    return string.Empty;

                return sb.ToString();
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }
}
