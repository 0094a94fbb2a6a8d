/*
 * Pairs one settings group with an owner and that owner's value, as one row of a group's item
 * list.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.Dialogs.OptionsDialog.CommonSettings
{
    public class SettingsItem : PropertyChangedBase
    {
        private readonly ISettingsGroup _settingsGroup;
        private readonly SettingsValue _value;
        private readonly SettingsItemOwner _owner;

        public SettingsItem(ISettingsGroup settingsGroup, SettingsItemOwner owner, SettingsValue value)
        {
            // Only the group is required; owner and value are stored without a null check.
            if (settingsGroup == null)
                throw new ArgumentNullException(nameof(settingsGroup));

            _settingsGroup = settingsGroup;
            _owner = owner;
            _value = value;
        }

        public ISettingsGroup SettingsGroup => _settingsGroup;

        public SettingsItemOwner Owner => _owner;

        public SettingsValue Value => _value;

        /// <summary>
        /// Displays the owner's OrgUnitTitle only, even when the owner has a person display name.
        /// </summary>
        public override string ToString()
        {
            return Owner.OrgUnitTitle;
        }

        /// <summary>
        /// Equality looks only at Owner, ignoring the group and the value, and any argument that is
        /// not a SettingsItem gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as SettingsItem;
            return other != null && other.Owner == Owner;
        }

        public override int GetHashCode()
        {
            return Owner.GetHashCode();
        }
    }
}
