/*
 * Builds the list of selectable roles for signature requests from the agreement roles setting, and
 * formats a Roles value as the text a request stores.
 */
using System.Collections.Generic;
using System.Linq;
using SettingsFeatures = Welletec.Pilot.Client.Dialogs.OptionsDialog.CommonSettings.SettingsFeatures;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Common;
using Welletec.Pilot.VisualElements;

namespace Welletec.Pilot.Client.Dialogs.PositionsSelector.SignatureRequests
{
    public static class RolesHelper
    {
        public static IEnumerable<Role> GetRoleList(ISettingsProvider settingsProvider)
        {
            // The setting value goes through Join(";") and is then split on ';'. For example, a
            // string "Author; Reviewer;;" gives the roles "Author" and "Reviewer", each using its
            // trimmed text as both name and value.
            var strRoles = settingsProvider.GetSettingValue(SettingsFeatures.DefaultSettingsFeatures.AgreementRolesFeatureKey).Join(";");
            var lstRoles = new List<Role>();
            // The first entry is always the localised "none" choice with a null value, even when
            // no roles are configured.
            lstRoles.Add(new Role(Welletec.Pilot.VisualElements.Properties.Resources.SelectionNone, null));

            if (!string.IsNullOrEmpty(strRoles))
            {
                lstRoles.AddRange(strRoles
                    .Split(';').Where(x => !string.IsNullOrEmpty(x))
                    .Select(x => new Role(x.Trim(), x.Trim())));
            }
            return lstRoles;
        }

        /// <summary>
        /// The text a signature request stores as its role (see OnPilotSigningListener.HasSign):
        /// the role's name.
        /// </summary>
        public static string ToString(Roles role)
        {
            return role.ToString();
        }
    }
}
