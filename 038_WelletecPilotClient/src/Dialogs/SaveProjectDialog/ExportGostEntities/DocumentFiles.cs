/*
 * Wraps a document's files so each one is written as a repeated File element. The getter creates
 * an empty list again after a null was assigned, so Document.ShouldSerializeFiles can read Count
 * safely.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Welletec.Pilot.Client.Dialogs.SaveProjectDialog.ExportGostEntities
{
    public class DocumentFiles
    {
        private List<DocumentFile> _files = new List<DocumentFile>();

        [XmlElement(IsNullable = false)]
        public List<DocumentFile> File
        {
            get
            {
                _files = _files ?? new List<DocumentFile>();
                return _files;
            }
            set { _files = value; }
        }
    }
}
