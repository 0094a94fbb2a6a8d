/*
 * Gathers the changes found during an import into a report. Each recording method adds or extends
 * one ImportReportItem per object Id, giving it a localized change label and a colour code, and
 * then raises the counter that matches the object's type. The counters feed the formatted summary
 * strings, while the many string properties are display texts filled in from outside. The report
 * also enumerates as a one-element sequence holding itself, so code that takes a sequence of
 * reports can be given a single one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.ClientCore
{
    public class ImportReport : IEnumerable<ImportReport>
    {
        /// <summary>
        /// Colour paired with each change label: green is used by ObjectCreated and by the
        /// annotation-added and annotation-message methods, blue by the other change methods, and
        /// red by deletions and empty documents.
        /// </summary>
        private const string BLUE_CHANGE_COLOR_CODE = "#2142DA";
        private const string GREEN_CHANGE_COLOR_CODE = "#52921F";
        private const string RED_CHANGE_COLOR_CODE = "#CC3F3F";

        /// <summary>
        /// Holds one entry per distinct object Id, in the order each Id was first reported; the
        /// setter is private, so the list object stays the same after construction.
        /// </summary>
        public IList<ImportReportItem> Items { get; private set; }

        public string ProjectName { get; set; }
        public string OrganisationName { get; set; }
        public int DocumentsAdded { get; set; }
        public int DocumentsDeleted { get; set; }
        public int DocumentsAddedNotSigned { get; set; }
        public int DocumentsWithAnnotationsChanged { get; set; }
        public int DocumentsWithAttributesChanged { get; set; }
        public int DocumentsWithContentChanged { get; set; }
        public int DocumentsWithContentChangedNotSigned { get; set; }
        public int DocumentsWithSignatureRequestsChanged { get; set; }
        public int SourceFilesAdded { get; set; }
        public int SourceFilesChanged { get; set; }
        public int SourceFilesWithAttributesChanged { get; set; }
        public int ShortcutAdded { get; set; }

        public string ReportTitleString { get; set; }
        public string ImportTimeString { get; set; }

        public string OverviewOfChangesString { get; set; }

        public string DetailizationString { get; set; }

        public string NameString { get; set; }

        public string TypeString { get; set; }

        public string ChangeString { get; set; }

        public string DocumentsAddedString { get; set; }

        public string DocumentsWithAnnotationsChangedString { get; set; }

        public string DocumentsDeletedString { get; set; }

        public string DocumentsWithAttributesChangedString { get; set; }

        public string DocumentsWithContentChangedString { get; set; }

        public string SourceFilesAddedString { get; set; }

        public string SourceFilesChangedString { get; set; }

        public string ShortcutAddedString { get; set; }

        public string NotSignedString { get; set; }
        public string NoChangesString { get; set; }

        public string DocumentsAddedFormattedString
        {
            get
            {
                // Adds the not-signed part only when there is one. For example, 5 added with 2
                // unsigned and NotSignedString "not signed" gives "5 (2 not signed)", while 5 with
                // 0 unsigned gives "5".
                if (DocumentsAddedNotSigned != 0)
                {
                    return $"{DocumentsAdded} ({DocumentsAddedNotSigned} {NotSignedString})";
                }
                else
                {
                    return DocumentsAdded.ToString();
                }
            }
        }

        public string DocumentWithContentChangedFormattedString
        {
            get
            {
                // Works like DocumentsAddedFormattedString but uses the content-changed counts: 3
                // changed with 1 unsigned gives "3 (1 not signed)" when NotSignedString is "not
                // signed".
                if (DocumentsWithContentChangedNotSigned != 0)
                {
                    return $"{DocumentsWithContentChanged} ({DocumentsWithContentChangedNotSigned} {NotSignedString})";
                }
                else
                {
                    return DocumentsWithContentChanged.ToString();
                }
            }
        }

        /// <summary>
        /// Starts with an empty item list and zero counters; the display strings stay null until
        /// they are set.
        /// </summary>
        public ImportReport()
        {
            Items = new List<ImportReportItem>();
            DocumentsAdded = 0;
            DocumentsAddedNotSigned = 0;
            DocumentsDeleted = 0;
            DocumentsWithAnnotationsChanged = 0;
            DocumentsWithAttributesChanged = 0;
            DocumentsWithContentChanged = 0;
            DocumentsWithContentChangedNotSigned = 0;
            DocumentsWithSignatureRequestsChanged = 0;
            SourceFilesAdded = 0;
            SourceFilesChanged = 0;
            ShortcutAdded = 0;
        }

        /// <summary>
        /// The new list holds the same ImportReportItem objects as the source, so a change appended
        /// to a shared item through either report's AddItem shows up in both. The counters and
        /// names are copied by value.
        /// </summary>
        public ImportReport(ImportReport report)
        {
            Items = new List<ImportReportItem>();
            foreach (var i in report.Items)
                Items.Add(i);

            DocumentsAdded = report.DocumentsAdded;
            DocumentsDeleted = report.DocumentsDeleted;
            DocumentsAddedNotSigned = report.DocumentsAddedNotSigned;
            DocumentsWithAnnotationsChanged = report.DocumentsWithAnnotationsChanged;
            DocumentsWithAttributesChanged = report.DocumentsWithAttributesChanged;
            DocumentsWithContentChanged = report.DocumentsWithContentChanged;
            DocumentsWithContentChangedNotSigned = report.DocumentsWithContentChangedNotSigned;
            DocumentsWithSignatureRequestsChanged = report.DocumentsWithSignatureRequestsChanged;
            SourceFilesAdded = report.SourceFilesAdded;
            SourceFilesChanged = report.SourceFilesChanged;
            ShortcutAdded = report.ShortcutAdded;
            OrganisationName = report.OrganisationName;
            ProjectName = report.ProjectName;
        }
        /// <summary>
        /// Yields exactly one element, this report itself.
        /// </summary>
        public IEnumerator<ImportReport> GetEnumerator()
        {
            return new List<ImportReport> { this }.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Types are checked in order: type Name "File" counts as a source file, then a fixed
        /// shortcut type name counts as a shortcut, then any other type with files counts as a
        /// document. A type that matches none of these still gets an item but raises no counter.
        /// </summary>
        public void ObjectCreated(Guid id, Guid parentGuid, string name, INType type)
        {
            AddItem(id, parentGuid, name, type, Welletec.Pilot.VisualElements.Properties.Resources.Added, GREEN_CHANGE_COLOR_CODE);

            if (type.Name == "File")
                SourceFilesAdded++;
            else if (type.Name == "Shortcut_E67517F1-93F5-4756-B651-133B816D43C8")
                ShortcutAdded++;
            else if (type.HasFiles)
                DocumentsAdded++;
        }

        /// <summary>
        /// This matches files by type Name, as ObjectCreated does. A changed document
        /// counts as not signed unless hasSignatures is true.
        /// </summary>
        public void ObjectContentChanged(Guid id, Guid parentGuid, string name, INType type, bool hasSignatures = false)
        {
            AddItem(id, parentGuid, name, type, Welletec.Pilot.VisualElements.Properties.Resources.ContentChanged,
                BLUE_CHANGE_COLOR_CODE);

            // A "File" type counts only as a changed source file and never as a document, so
            // hasSignatures matters only for other types that have files.
            if (type.Name == "File")
                SourceFilesChanged++;
            else if (type.HasFiles)
            {
                DocumentsWithContentChanged++;
                if (!hasSignatures) DocumentsWithContentChangedNotSigned++;
            }
        }

        public void EmptyDocAdded(Guid id, Guid parentGuid, string name, INType type)
        {
            AddItem(
                id,
                parentGuid,
                name,
                type,
                Welletec.Pilot.VisualElements.Properties.Resources.EmptyDocAdded,
                RED_CHANGE_COLOR_CODE);
            // Counts toward DocumentsAdded whatever the type is, and leaves
            // DocumentsAddedNotSigned unchanged.
            DocumentsAdded++;
        }

        /// <summary>
        /// Counts only files or types with files, again matching files by Name.
        /// </summary>
        public void AttributesChanged(Guid id, Guid parentGuid, string name, INType type)
        {
            AddItem(id, parentGuid, name, type, Welletec.Pilot.VisualElements.Properties.Resources.AttributesChanged,
                BLUE_CHANGE_COLOR_CODE);

            if (type.Name == "File")
                SourceFilesWithAttributesChanged++;
            else if (type.HasFiles)
            {
                DocumentsWithAttributesChanged++;
            }
        }

        public void DeleteObject(Guid id, Guid parentGuid, string name, INType type)
        {
            // Passes isDeleted as true, which takes effect only if this is the first change
            // recorded for the Id. DocumentsDeleted counts every call, whatever the type.
            AddItem(id, parentGuid, name, type, Welletec.Pilot.VisualElements.Properties.Resources.Deleted,
                RED_CHANGE_COLOR_CODE, true);
            DocumentsDeleted++;
        }

        public void AnnotationsAdded(Guid id, Guid parentGuid, string name, INType type)
        {
            AddItem(id, parentGuid, name, type, Welletec.Pilot.VisualElements.Properties.Resources.AnnotationsAdded,
                GREEN_CHANGE_COLOR_CODE);
            DocumentsWithAnnotationsChanged++;
        }

        /// <summary>
        /// Records the change without raising any counter.
        /// </summary>
        public void AnnotationMessagesChanged(Guid id, Guid parentGuid, string name, INType type)
        {
            AddItem(id, parentGuid, name, type, Welletec.Pilot.VisualElements.Properties.Resources.AnnotationMessagesChanged,
                GREEN_CHANGE_COLOR_CODE);
        }

        public void AnnotationsChanged(Guid id, Guid parentGuid, string name, INType type)
        {
            AddItem(id, parentGuid, name, type, Welletec.Pilot.VisualElements.Properties.Resources.AnnotationsChanged,
                 BLUE_CHANGE_COLOR_CODE);
            // AnnotationsAdded and AnnotationsChanged both raise the same
            // DocumentsWithAnnotationsChanged counter.
            DocumentsWithAnnotationsChanged++;
        }

        public void SignatureRequestsChanged(Guid id, Guid parentGuid, string name, INType type)
        {
            AddItem(id, parentGuid, name, type, Welletec.Pilot.VisualElements.Properties.Resources.SignatureRequestsChanged,
                 BLUE_CHANGE_COLOR_CODE);
            DocumentsWithSignatureRequestsChanged++;
        }

        /// <summary>
        /// Finds an existing item by Id with a linear scan. A new Id gets an item whose change list
        /// starts with this one pair, and a known Id gets the pair appended. The name, parent, type
        /// title and IsDeleted flag come from the first call for an Id only. The public methods
        /// raise their counters on every call, so reporting the same object twice counts it twice.
        /// </summary>
        private void AddItem(Guid id, Guid parentGuid, string name, INType type, string changeString, string colorCode,
            bool isDeleted = false)
        {
            var i = Items.FirstOrDefault(x => x.Id.Equals(id));
            if (i == null)
            {
                Items.Add(new ImportReportItem(id, parentGuid, name, type.Title,
                    new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>(changeString, colorCode) },
                      isDeleted));
            }
            else
            {
                i.Changes.Add(new KeyValuePair<string, string>(changeString, colorCode));
            }
        }
    }
}
