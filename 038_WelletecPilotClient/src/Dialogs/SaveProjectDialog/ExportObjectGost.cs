/*
 * Base node of the export tree, written by XmlSerializer. Id, ParentId, TypeName, Attributes,
 * Children and Relations become XML. The storage object, the parent link, the export context and
 * the on-disk location are XmlIgnore and only live at run time. A node's folder path is built
 * lazily by walking up Parent, so the root must have LocationPath set explicitly.
 * GetAllDescendants flattens a tree for later passes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Welletec.Pilot.Client.Dialogs.SaveProjectDialog.ExportGostEntities;
using Welletec.Pilot.Client.ProjectImport;

namespace Welletec.Pilot.Client.Dialogs.SaveProjectDialog
{
    public abstract class ExportObjectGost
    {
        protected string _locationName;
        protected string _locationPath;

        protected ExportObjectGost(IDocumentObject storageObject, ExportContext exportContext, ExportObjectGost parent)
        {

            Id = storageObject.Id;
            StorageObject = storageObject;
            InternalTypeName = storageObject.Type.Name;
            ExportContext = exportContext;
            var typeToExport = storageObject.Type.Name;
            // When the map holds the type, its exported name replaces the default. On a miss,
            // TryGetValue sets typeToExport to null, so the next line falls back to the storage
            // type name. With no map, the call is skipped and the initial value stays.
            ExportContext.AttributesMap?.Types?.TryGetValue(storageObject.Type.Name, out typeToExport);
            
            TypeName = !string.IsNullOrEmpty(typeToExport) ? typeToExport : storageObject.Type.Name;
            ParentId = storageObject.ParentId;
            Parent = parent;
            Attributes = ExportImportUtils.GetAttributesToExport(storageObject.Type, storageObject.Attributes, ExportContext.AttributesMap);
        }

        /// <summary>
        /// Lets subclasses offer the parameterless constructor XmlSerializer needs. Nodes made this
        /// way, like the source-files folder, must have their links and location set by hand.
        /// </summary>
        protected ExportObjectGost()
        {
        }

        [XmlAttribute]
        public string TypeName { get; set; }

        [XmlIgnore]
        public virtual string InternalTypeName { get; protected set; }

        private Attributes _attributes;
        private Children _children;
        private List<Relation> _relations;

        [XmlAttribute]
        public Guid Id { get; set; }

        [XmlAttribute]
        public Guid ParentId { get; set; }

        [XmlElement]
        public Attributes Attributes
        {
            get
            {
                // The getters create empty collections on demand, so callers can add children
                // without null checks.
                _attributes = _attributes ?? new Attributes();
                return _attributes;
            }
            set
            {
                _attributes = value;
            }
        }

        [XmlElement]
        public Children Children
        {
            get
            {
                _children = _children ?? new Children();
                return _children;
            }
            set
            {
                _children = value;
            }
        }

        public List<Relation> Relations
        {
            get
            {
                _relations = _relations ?? new List<Relation>();
                return _relations;
            }
            set
            {
                _relations = value;
            }
        }

        [XmlIgnore]
        public IDocumentObject StorageObject { get; set; }

        [XmlIgnore]
        public string LocationName
        {
            get
            {
                // Computed once from the storage object's title. Setting null or empty makes the
                // next read recompute it, which needs StorageObject to be present.
                if (string.IsNullOrEmpty(_locationName))
                    _locationName = ExportContext.ResolveFolderName(StorageObject.GetTitle());

                return _locationName;
            }
            set
            {
                _locationName = value;
            }
        }

        [XmlIgnore]
        public string LocationPath
        {
            get
            {
                // Built from the parent's own path plus the parent's folder name, for example
                // "C:\out" + "Proj" gives "C:\out\Proj". The recursion stops only at a node whose
                // LocationPath was assigned.
                if (string.IsNullOrEmpty(_locationPath))
                    _locationPath = Path.Combine(Parent.LocationPath, Parent.LocationName);

                return _locationPath;
            }
            set
            {
                _locationPath = value;
            }
        }

        [XmlIgnore]
        public ExportObjectGost Parent { get; set; }

        [XmlIgnore]
        public ExportContext ExportContext { get; set; }

        [XmlIgnore]
        public string IndexPagePath
        {
            get
            {
                return Path.Combine(LocationPath, LocationName, "_start.html");
            }
        }

        [XmlIgnore]
        public bool IsFolderCreated { get; set; }

        public static bool IsActiveExportEntity(string name)
        {
            return Document.IsDocumentEntity(name) ||
                   Folder.IsFolderEntity(name) ||
                   Project.IsProjectEntity(name);
        }
        /// <summary>
        /// XmlSerializer's ShouldSerialize convention. It reads the field rather than the property,
        /// so checking does not create an empty Children.
        /// </summary>
        public bool ShouldSerializeChildren()
        {
            return _children != null
                   && (_children.Document.Any() || _children.Folder.Any());
        }

        public bool ShouldSerializeRelations()
        {
            return Relations != null && Relations.Any();
        }

        /// <summary>
        /// Depth-first, stack-based walk. Folders are pushed and expanded later, in reverse push
        /// order. Documents are yielded directly and their own children are not visited. Results
        /// are produced lazily as the caller enumerates.
        /// </summary>
        public IEnumerable<ExportObjectGost> GetAllDescendants()
        {
            var nodes = new Stack<ExportObjectGost>(new[] { this });
            while (nodes.Any())
            {
                var node = nodes.Pop();
                yield return node;
                foreach (var n in node.Children.Document)
                    yield return n;

                foreach (var child in node.Children.Folder)
                    nodes.Push(child);
            }
        }
    }
}
