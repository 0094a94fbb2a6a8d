/*
 * Wraps a DServerAdministrator record so a bindable view can edit it in place. Each editable
 * property reads and writes straight through to the wrapped object and raises a change
 * notification, so edits land in the source with no copy step. Import status is held only in the
 * wrapper. Equality and hashing use the source Id.
 */
using System;

using Welletec.Pilot.DataClasses;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.MyAdmin.ServerSettings.GeneralServerSettings
{
    /// <summary>
    /// <see cref="DServerAdministrator"/> wrapper.
    /// </summary>
    internal class Administrator : PropertyChangedBase
    {
        private readonly DServerAdministrator _source;

        public Administrator(DServerAdministrator administratorSource)
        {
            // Rejecting null here lets every property use _source without a null check.
            _source = administratorSource ?? throw new ArgumentNullException(nameof(administratorSource));

            DisplayName = administratorSource.DisplayName;
            // Either identifier being non-empty marks the administrator as imported. For example,
            // a Sid with a null UidDn gives true. With both empty the flag keeps its default of
            // false.
            if (!string.IsNullOrEmpty(_source.UidDn) || !string.IsNullOrEmpty(_source.Sid))
                IsImported = true;
        }

        /// <summary>
        /// Exposed as Name but backed by the source's Login field.
        /// </summary>
        public string Name
        {
            get => _source.Login;
            set
            {
                _source.Login = value;
                NotifyOfPropertyChange(nameof(Name));
            }
        }

        public string DisplayName
        {
            get => _source.DisplayName;
            set
            {
                _source.DisplayName = value;
                NotifyOfPropertyChange(nameof(DisplayName));
            }
        }

        public string Email
        {
            get => _source.Email;
            set
            {
                _source.Email = value;
                NotifyOfPropertyChange(nameof(Email));
            }
        }

        public string Phone
        {
            get => _source.Phone;
            set
            {
                _source.Phone = value;
                NotifyOfPropertyChange(nameof(Phone));
            }
        }

        private bool _isImported;

        /// <summary>
        /// Stored only in the wrapper, so setting it never changes the wrapped record.
        /// </summary>
        public bool IsImported
        {
            get => _isImported;
            set
            {
                _isImported = value;
                NotifyOfPropertyChange(nameof(IsImported));
            }
        }

        public string AllowedIp
        {
            get => _source.AllowedIp;
            set
            {
                _source.AllowedIp = value;
                NotifyOfPropertyChange(nameof(AllowedIp));
            }
        }

        public DServerAdministrator Source => _source;

        /// <summary>
        /// Two wrappers are equal when their sources share an Id, even if they are separate objects
        /// with different field values.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is Administrator other)
                return other.Source.Id == Source.Id;
            return false;
        }

        public override int GetHashCode()
        {
            return Source.Id.GetHashCode();
        }
    }
}
