/*
 * Wraps the shell function AssocQueryString to read one piece of association data for the "open"
 * verb, such as the friendly name, command, executable or DDE strings. The data is looked up by
 * ProgID or by executable name, depending on the flags. Any failure gives an empty string instead
 * of an exception.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Welletec.Pilot.BimViewer.Tools.FileAssociation
{
    public class FileAssociation
    {
        [DllImport("Shlwapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern UInt32 AssocQueryString(Assocf flags, Assocstr str, string pszAssoc, string pszExtra, [Out] StringBuilder pszOut, ref UInt32 pcchOut);

        
        internal static string GetAppInfo(Assocf assocf, Assocstr assocStr, string progId)
        {
            return AssocQueryString(assocf, assocStr, progId);
        }

        /// <summary>
        /// Uses two calls. The first passes a null buffer so that pcchOut receives the needed
        /// length, and it must return 1 (S_FALSE). The second fills a buffer of that size and must
        /// return 0 (S_OK). Any other result returns an empty string.
        /// </summary>
        private static string AssocQueryString(Assocf assocf, Assocstr association, string pszAssoc)
        {
            try
            {
                uint pcchOut = 0;
                if (AssocQueryString(assocf, association, pszAssoc, "open", null, ref pcchOut) != 1)
                    return string.Empty;
                var builder = new StringBuilder((int)pcchOut);
                return AssocQueryString(assocf, association, pszAssoc, "open", builder, ref pcchOut) == 0
                    ? builder.ToString()
                    : string.Empty;
            }
            catch (Exception e)
            {
                return string.Empty;
            }
        }
    }
}
