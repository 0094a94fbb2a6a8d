/*
 * Checks whether a user name belongs to the local built-in Administrators group, and throws
 * SecurityException when it does not. On Windows the group's localized name comes from its
 * well-known SID, and its members are searched through the WinNT directory provider. On other
 * platforms the method returns without checking, unless the name is null.
 */
using System;
using System.DirectoryServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Principal;

namespace Welletec.Pilot.BimServer.Worker.Pipe
{
    public class PipeStreamSecurity
    {
        public void CheckPermissions(string userName)
        {
            // A null name is rejected on every platform, before the platform branch.
            if (userName == null)
                throw new SecurityException("Unable to verify user identity.");

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                using (var root = new DirectoryEntry($"WinNT://{Environment.MachineName}"))
                {
                    // The group is looked up by its SID rather than a fixed name, so localized
                    // group names still resolve.
                    var sid = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
                    var groupName = sid.Translate(typeof(NTAccount)).Value;
                    // The translated value has the form "BUILTIN\Administrators", so the text
                    // after the last backslash gives "Administrators"; with no backslash,
                    // LastIndexOf returns -1 and the whole string is kept.
                    var administratorsName =
                        groupName.Substring(groupName.LastIndexOf("\\", StringComparison.Ordinal) + 1);
                    using (var administrators = root.Children.Find(administratorsName, "group"))
                    {
                        if (FindUserInGroup(administrators, userName))
                            return;

                        throw new SecurityException("Admin permissions is required to execute command.");
                    }
                }
            }
        }

        /// <summary>
        /// Walks a group's members depth-first, recursing into nested groups, and compares each
        /// other member's name with the user name using a case-insensitive current-culture
        /// comparison.
        /// </summary>
        private bool FindUserInGroup(DirectoryEntry group, string userName)
        {
            var members = group.Invoke("members", null);
            if (members == null)
                return false;

            foreach (var member in (System.Collections.IEnumerable) members)
            {
                // Each native member object is wrapped in its own DirectoryEntry so it is disposed
                // after it is inspected.
                using (var memberEntry = new DirectoryEntry(member))
                {
                    if (memberEntry.SchemaClassName == "Group")
                    {
                        if (FindUserInGroup(memberEntry, userName))
                            return true;
                    }
                    else if (string.Equals(memberEntry.Name, userName, StringComparison.CurrentCultureIgnoreCase))
                        return true;
                }
            }

            return false;
        }
    }
}
