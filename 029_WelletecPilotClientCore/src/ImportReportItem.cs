/*
 * Holds one object's entry in an import report. Its identity, parent, name, type title and
 * deletion flag are fixed at construction, and it carries a list of (label, colour code) change
 * pairs.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.ClientCore
{
    public class ImportReportItem
    {
        public Guid Id
        {
            get;
            private set;
        }

        public Guid ParentId
        {
            get;
            private set;
        }

        public string Name
        {
            get;
            private set;
        }

        public string TypeName
        {
            get;
            private set;
        }

        public bool IsDeleted
        {
            get;
            private set;
        }

        public List<KeyValuePair<string, string>> Changes { get; internal set; }

        public ImportReportItem(
            Guid id,
            Guid parentGuid,
            string name,
            string typeName,
            List<KeyValuePair<string, string>> changes,
            bool isDeleted)
        {
            Id = id;
            ParentId = parentGuid;
            Name = name;
            TypeName = typeName;
            // The list passed in is stored as it is, so ImportReport appends later changes to it
            // directly.
            Changes = changes;
            IsDeleted = isDeleted;
        }
    }
}
