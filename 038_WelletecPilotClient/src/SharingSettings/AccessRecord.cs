/*
 * Holds per-position access entries for sharing settings and wraps them for display and editing.
 * AccessRecord pairs a position id with an Access value, an inherited flag and a modification
 * kind. AccessRecordToDisplay exposes one record to the view and writes each edit back into that
 * same record object. Each edit marks the record modified and raises RecordChanged and a
 * property-change notification, and GetAccessRecord hands the record back so callers see the
 * edits. The filter rule, usable as a XAML markup extension, matches display records by position
 * display name.
 */
using System.Collections.Generic;
using Welletec.Pilot.Core;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.SharingSettings
{
    public class AccessRecord
    {
        public AccessRecord(int positionId, Access access, AccessRecordModificationKind modificationKind = AccessRecordModificationKind.None)
        {
            PositionId = positionId;
            Access = access;
            ModificationKind = modificationKind;
        }

        public int PositionId { get; set; }

        public Access Access { get; set; }

        public bool IsInherited { get; set; }

        public AccessRecordModificationKind ModificationKind { get; set; }

        /// <summary>
        /// Records are equal when PositionId and Access both match; IsInherited and
        /// ModificationKind are ignored, so an inherited and a direct record with the same access
        /// compare equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var item = obj as AccessRecord;
            if (item != null && PositionId == item.PositionId)
            {
                return Access.Equals(item.Access);
            }

            return false;
        }

        /// <summary>
        /// Hashing only PositionId keeps equal records on the same hash, since equality also
        /// requires a matching PositionId.
        /// </summary>
        public override int GetHashCode()
        {
            return PositionId.GetHashCode();
        }
    }

    /// <summary>
    /// Pairs a built list of records with an IsReducedToIntersection flag, both fixed at
    /// construction.
    /// </summary>
    internal class AccessRecordsListBuildResult
    {
        public AccessRecordsListBuildResult(List<AccessRecord> accessRecords, bool isReducedToIntersection)
        {
            AccessRecords = accessRecords;
            IsReducedToIntersection = isReducedToIntersection;
        }

        public List<AccessRecord> AccessRecords { get; private set; }

        public bool IsReducedToIntersection { get; private set; }
    }

    public class AccessRecordToDisplay : PropertyChangedBase
    {
        private readonly AccessRecord _accessRecord;

        public event System.EventHandler RecordChanged;

        public AccessRecordToDisplay(AccessRecord accessRecord, string orgUnitDisplayName, EditLimitationReason editLimitation)
        {
            _accessRecord = accessRecord;
            PositionDisplayName = orgUnitDisplayName;
            EditLimitation = editLimitation;
        }

        public AccessRecordToDisplay()
        {
            // Wraps a placeholder record with position 0 and a default Access; EditLimitation
            // keeps its default value.
            _accessRecord = new AccessRecord(0, new Access(), AccessRecordModificationKind.None);
            PositionDisplayName = string.Empty;
        }

        public string PositionDisplayName { get; private set; }

        public int PositionId
        {
            get { return _accessRecord.PositionId; }
        }

        public bool IsInheritable
        {
            get 
            {
                return _accessRecord.Access.IsInheritable;
            }
            set 
            {
                // The Access value is read, changed and assigned back, so the record holds the new
                // value whatever kind of type Access is.
                var newAccess = _accessRecord.Access;
                newAccess.IsInheritable = value;
                _accessRecord.Access = newAccess;
                // A New record stays New; any other kind, such as None, becomes Modified after the
                // edit.
                if (_accessRecord.ModificationKind != AccessRecordModificationKind.New)
                {
                    _accessRecord.ModificationKind = AccessRecordModificationKind.Modified;
                }
                // RecordChanged is raised before the property-change notification.
                NotifyOfRecordChanged();
                NotifyOfPropertyChange(() => IsInheritable);
            }
        }
        
        public bool IsInherited
        {
            get { return _accessRecord.IsInherited; }
        }

        public AccessLevel AccessLevel
        {
            get 
            {
                return _accessRecord.Access.AccessLevel;
            }
            set 
            {
                var newAccess = _accessRecord.Access;
                newAccess.AccessLevel = value;
                _accessRecord.Access = newAccess;
                if (_accessRecord.ModificationKind != AccessRecordModificationKind.New)
                {
                    _accessRecord.ModificationKind = AccessRecordModificationKind.Modified;
                }
                NotifyOfRecordChanged();
                NotifyOfPropertyChange(() => AccessLevel);
            }
        }

        public AccessRecordModificationKind ModificationKind
        {
            get { return _accessRecord.ModificationKind; }
            set { _accessRecord.ModificationKind = value; }
        }

        public override bool Equals(object obj)
        {
            // Both operands are typed as object here, so == compares references and only the same
            // instance is equal.
            return obj is AccessRecordToDisplay && (this == obj);
        }

        public override int GetHashCode()
        {
            // The same instance always gives the same position id, which keeps the hash consistent
            // with reference equality.
            return _accessRecord.PositionId.GetHashCode();
        }

        public EditLimitationReason EditLimitation { get; set; }

        public AccessRecord GetAccessRecord()
        {
            return _accessRecord;
        }

        private void NotifyOfRecordChanged()
        {
            if (RecordChanged != null)
            {
                RecordChanged(this, new System.EventArgs());
            }
        }

        public override string ToString()
        {
            // Gives text like "{display name}-{access level}-IsInherited:True".
            return string.Format("{0}-{1}-IsInherited:{2}", PositionDisplayName, AccessLevel, IsInherited);
        }
    }

    public class AccessRecordToDisplayFilterRule : System.Windows.Markup.MarkupExtension, IFilterRule
    {
        public override object ProvideValue(System.IServiceProvider serviceProvider)
        {
            // Returns itself so the rule can be declared directly in XAML.
            return this;
        }

        public bool Matches(object obj, string filter)
        {
            // An empty or null filter matches every item.
            if (string.IsNullOrEmpty(filter))
                return true;

            // The direct cast throws for an object of another type; only null reaches the false
            // branch.
            var record = (AccessRecordToDisplay)obj;
            if (record == null)
                return false;

            // How the filter is split into words and combined is left to
            // FilterRuleHelper.MatchesByWords, which calls ContainsText.
            return FilterRuleHelper.MatchesByWords(record, filter, ContainsText);
        }

        private bool ContainsText(AccessRecordToDisplay item, string text)
        {
            // Case-insensitive substring search in the display name, so "sale" matches "Sales
            // Manager".
            return item.PositionDisplayName.IndexOf(text, System.StringComparison.InvariantCultureIgnoreCase) != -1;
        }
    }
}
