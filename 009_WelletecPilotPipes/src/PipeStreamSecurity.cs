/*
 * Decides whether the user named on the pipe may run commands: a null name is rejected, and any
 * other name must belong to the local Administrators group. The first attempt builds a
 * WindowsPrincipal from the name and tests its role. If that throws for any reason, including a
 * failed role test, the check is repeated by walking the group's members through the WinNT
 * directory provider.
 */
using System;
using System.DirectoryServices;
using System.Runtime.InteropServices;
using System.Security.Principal;
using Newtonsoft.Json.Linq;

namespace Welletec.Pilot.Pipes
{
    public class PipeStreamSecurity
    {
        public void CheckPermissions(string userName)
        {
            if (userName == null)
                throw new System.Security.SecurityException("Unable to verify user identity.");

            // Off Windows no membership test is made, so every non-null name passes.
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) 
                return;

            try
            {
                CheckPermissionsNew(userName);
            }
            catch (Exception)
            {
                // The fallback runs whenever CheckPermissionsNew throws, whether the identity
                // could not be built or the user was found not to be an administrator.
                CheckPermissionsOld(userName);
            }
        }

        public void CheckPermissionsNew(string userName)
        {
            using (var windowsIdentity = new WindowsIdentity(userName))
            {
                var windowsPrincipal = new WindowsPrincipal(windowsIdentity);
                if (!windowsPrincipal.IsInRole(WindowsBuiltInRole.Administrator))
                    throw new System.Security.SecurityException($"Administrator privileges are required to execute the command. [{userName}]");

            }
        }

        public void CheckPermissionsOld(string userName)
        {
            using (var userDirectoryEntry = new DirectoryEntry("WinNT://" + Environment.MachineName))
            {
                // The well-known Administrators SID is translated to an account name such as
                // BUILTIN\Administrators. The text after the last backslash is then used as the
                // group name to look up, so a localized group name still matches.
                string sidAdministrators = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null).Translate(typeof(NTAccount)).Value;
                int index = sidAdministrators.LastIndexOf("\\", StringComparison.Ordinal);
                var windowsUserGroup = sidAdministrators.Substring(index + 1);
                using (var administratorsGroupIterator = userDirectoryEntry.Children.Find(windowsUserGroup, "group"))
                {
                    if (FindUserInGroup(administratorsGroupIterator, userName))
                        return;
                }
            }
            throw new System.Security.SecurityException("Admin permissions is required to execute command.");
        }

        private bool FindUserInGroup(DirectoryEntry group, string userName)
        {
            // Invoking members returns the group's member objects as an enumerable, or null when
            // there are none.
            var members = group.Invoke("members", null);
            if (members == null)
                return false;
            foreach (var member in (System.Collections.IEnumerable)members)
            {
                using (var memberEntry = new DirectoryEntry(member))
                {
                    // Nested groups are searched recursively. Any other member matches on its
                    // Name, compared case-insensitively with the current culture.
                    if (memberEntry.SchemaClassName == "Group")
                    {
                        if (FindUserInGroup(memberEntry, userName))
                            return true;
                    }
                    else
                    {
                        if (String.Equals(memberEntry.Name, userName, StringComparison.CurrentCultureIgnoreCase))
                            return true;
                    }
                }
            }
            return false;
        }
    }
}
