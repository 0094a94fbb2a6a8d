/*
 * Converts data-layer records (D- and M-prefixed types) into N-prefixed objects by passing each
 * record to the matching N-type constructor, and turns an NObject back into a DObject. The
 * single-object converters return null for null input, while the list converters expect a non-null
 * source. A second group of extension methods on List<DChild> adds, removes and queries child
 * references by object id and type id. AsImmutable turns such a list into a read-only collection
 * of NChild values.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core
{
    public static class DataConvert
    {
        public static NPerson NPerson(DPerson source)
        {
            return source == null ? null : new NPerson(source);
        }

        public static NOrganisationUnit NOrganisationUnit(DOrganisationUnit source)
        {
            return source == null ? null : new NOrganisationUnit(source);
        }

        public static DObject DObject(NObject source)
        {
            return source == null ? null : source.DObject();
        }        

        /// <summary>
        /// Builds the whole list at once through ToList, so later changes to source are not
        /// reflected. A null source throws from Select.
        /// </summary>
        public static List<NChangeset> Changesets(IEnumerable<DChangeset> source)
        {
            return source.Select(c => new NChangeset(c)).ToList();
        }
        
        public static List<NChange> Changes(IEnumerable<DChange> source)
        {
            return source.Select(c => new NChange(c)).ToList();
        }

        public static List<NType> Types(IEnumerable<MType> source)
        {
            return source.Select(t => new NType(t)).ToList();
        }

        public static List<NObject> Objects(IEnumerable<DObject> source)
        {
            return source.Select(o => new NObject(o)).ToList();
        }

        public static List<NSettingsChange> SettingsChanges(IEnumerable<DSettingsChange> source)
        {
            return source.Select(o => new NSettingsChange(o)).ToList();
        }

        /// <summary>
        /// Keeps the source's key order and unwraps each DValue to its inner Value. Keys are
        /// interned so equal attribute names across many converted objects share one string
        /// instance. Keys are already unique in the source SortedList, so Add cannot hit a
        /// duplicate.
        /// </summary>
        public static SortedList<string, object> Attributes(SortedList<string, DValue> source)
        {
            var attributes = new SortedList<string, object>(source.Count);
            foreach (var attribute in source)
            {
                attributes.Add(string.Intern(attribute.Key), attribute.Value.Value);
            }
            return attributes;
        }

        /// <summary>
        /// Presizes the result to source.Count so the loop appends without reallocating.
        /// </summary>
        public static List<NFile> Files(List<DFile> source)
        {
            var files = new List<NFile>(source.Count);
            foreach (var file in source)
            {
                files.Add(new NFile(file));
            }
            return files;
        }

        public static List<NFilesSnapshot> FilesSnapshots(List<DFilesSnapshot> source)
        {
            var snapshots = new List<NFilesSnapshot>(source.Count);
            foreach (var snap in source)
            {
                snapshots.Add(new NFilesSnapshot(snap));
            }
            return snapshots;
        }

        public static List<NAttribute> MetaAttributes(List<MAttribute> source)
        {
            var attributes = new List<NAttribute>(source.Count);
            foreach (var attr in source)
            {
                attributes.Add(new NAttribute(attr));
            }
            return attributes;            
        }

        public static List<NSignature> Signature(List<DSignature> source)
        {
            var signatures = new List<NSignature>(source.Count);
            foreach (var signature in source)
            {
                signatures.Add(new NSignature(signature));
            }
            return signatures;            
        }

        public static NAnnotationReadHistory AnnotationCorrespondenceHistory(DAnnotationCorrespondenceHistory source)
        {
            return new NAnnotationReadHistory(source);
        }

        /// <summary>
        /// Copies into a fresh array before wrapping it, so later edits to children do not show
        /// through the returned collection.
        /// </summary>
        public static ReadOnlyCollection<NChild> AsImmutable(this List<DChild> children)
        {
            var array = new NChild[children.Count];
            for (int i = 0; i < children.Count; i++)
            {
                array[i] = new NChild(children[i]);
            }
            return new ReadOnlyCollection<NChild>(array);
        }

        /// <summary>
        /// Stores only the object's Id and TypeId. Nothing checks for an existing entry, so adding
        /// the same object twice yields two entries.
        /// </summary>
        public static void Add(this List<DChild> children, DObject child)
        {
            children.Add(new DChild
            {
                ObjectId = child.Id,
                TypeId = child.TypeId
            });
        }

        public static void Add(this List<DChild> children, Guid childId, int typeId)
        {
            children.Add(new DChild
            {
                ObjectId = childId,
                TypeId = typeId
            });
        }

        /// <summary>
        /// Each object goes through Add and is stored as a child entry. An empty argument list
        /// changes nothing.
        /// </summary>
        public static void AddRange(this List<DChild> children, params DObject[] toAdd)
        {
            foreach (var child in toAdd)
            {
                children.Add(child);
            }
        }

        /// <summary>
        /// Removes every entry with this id, including duplicates left by repeated Add calls.
        /// </summary>
        public static void Remove(this List<DChild> children, Guid objectId)
        {
            children.RemoveAll(x => x.ObjectId == objectId);
        }

        public static bool Contains(this List<DChild> children, Guid objectId)
        {
            return children.Any(x => x.ObjectId == objectId);
        }

        /// <summary>
        /// The filter is deferred and runs only when the result is enumerated, so it sees the list
        /// as it is at that time.
        /// </summary>
        public static IEnumerable<Guid> OfType(this List<DChild> children, int typeId)
        {
            return children.Where(x => x.TypeId == typeId).Select(x => x.ObjectId);
        }

        public static IEnumerable<Guid> OfType(this IEnumerable<NChild> children, int typeId)
        {
            return children.Where(x => x.TypeId == typeId).Select(x => x.ObjectId);
        }
    }
}
