/*
 * Holds the child folders and documents of an export node as repeated Folder and Document XML
 * elements. Both getters create an empty list on demand, even after a setter assigned null, so
 * callers can Add without null checks. AddChild sorts an export object into the matching list by
 * its runtime type.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Welletec.Pilot.Client.Dialogs.SaveProjectDialog.ExportGostEntities
{
    public class Children
    {
        private List<Folder> _folders;

        private List<Document> _documents;

        /// <summary>
        /// The comparison is exact and case-sensitive.
        /// </summary>
        public static bool IsChildrenEntity(string name)
        {
            return "Children" == name;
        }

        [XmlElement(IsNullable = false)]
        public List<Folder> Folder
        {
            get
            {
                _folders = _folders ?? new List<Folder>();
                return _folders;
            }
            set { _folders = value; }
        }

        [XmlElement(IsNullable = false)]
        public List<Document> Document
        {
            get
            {
                _documents = _documents ?? new List<Document>();
                return _documents;
            }
            set { _documents = value; }
        }

        /// <summary>
        /// Document and Folder are separate subclasses, so the order of the two checks does not
        /// change the result.
        /// </summary>
        public void AddChild(ExportObjectGost child)
        {
            var doc = child as Document;
            if (doc != null)
            {
                Document.Add(doc);
                return;
            }

            var fold = child as Folder;
            if (fold != null)
            {
                Folder.Add(fold);
                return;
            }

            // Any export object that is neither a Document nor a Folder throws ArgumentException.
            throw new ArgumentException("child");
        }
    }
}
