/*
 * Merges metadata loaded from a file into the current metadata, and writes the current metadata
 * out without its deleted types. Import resets the tracking state, deserializes, and passes both
 * sets to Merge. Merge works on a clone of the current metadata with Version raised by one, merges
 * each incoming type by its Kind, renumbers sort orders, then rebuilds child links. Links are
 * captured as type names before merging, because incoming Ids and newly given Ids differ from
 * those in the result. After merging, the names are mapped back to Ids. GetAddedTypes and
 * GetUpdatedTypes report the titles gathered by the last Import.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Core;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.MyAdmin
{
    internal class ConfigurationControl
    {
        private readonly IMetadataSerializer _serializer;
        private readonly DMetadata _currentMetadata;
        /// <summary>
        /// Titles of user types added by the last Import; _updatesTypes holds the titles of
        /// replaced ones.
        /// </summary>
        private readonly List<string> _addedTypes = new List<string>();
        private readonly List<string> _updatesTypes = new List<string>();
        /// <summary>
        /// Maps a type name to child type names, shared by the link save and restore steps of one
        /// merge.
        /// </summary>
        private readonly Dictionary<string, IList<string>> _typeLinks;
        public ConfigurationControl(IMetadataSerializer serializer, DMetadata currentMetadata)
        {
            if (serializer == null)
            {
                throw new ArgumentNullException("serializer");
            }

            if (currentMetadata == null)
            {
                throw new ArgumentNullException("currentMetadata");
            }

            _serializer = serializer;
            _currentMetadata = currentMetadata;
            _typeLinks = new Dictionary<string, IList<string>>();
        }

        public void Export(string filename)
        {
            // Rewrites the list held by _currentMetadata in place, so deleted types are also gone
            // from this instance after export.
            var types = _currentMetadata.Types.Where(t => t.IsDeleted == false).ToList();
            _currentMetadata.Types.Clear();
            _currentMetadata.Types.AddRange(types);
            _serializer.Serialize(filename, _currentMetadata);
        }

        public DMetadata Import(string filename)
        {
            // The added and updated lists and the link dictionary are reset per import.
            _updatesTypes.Clear();
            _addedTypes.Clear();
            _typeLinks.Clear();
            var loadedMetadata = _serializer.Deserialize(filename);

            return Merge(loadedMetadata, _currentMetadata);
        }

        public IList<string> GetUpdatedTypes()
        {
            return _updatesTypes;
        }


        public IList<string> GetAddedTypes()
        {
            return _addedTypes;
        }

        private DMetadata Merge(DMetadata newMetadata, DMetadata currentMetadata)
        {
            // Current links go in first, so for a name found in both sets the current children
            // come first and imported ones are appended when not already present.
            SaveLinksToDictionary(_typeLinks, currentMetadata.Types);
            SaveLinksToDictionary(_typeLinks, newMetadata.Types);

            var resultMetadata = currentMetadata.Clone();
            // For example, a current Version of 4 gives a result Version of 5.
            resultMetadata.Version += 1;

            foreach (var newType in newMetadata.Types)
            {
                MergeTypeToMetadata(resultMetadata, newType);
            }

            ReindexSortOrder(resultMetadata.Types);

            RestoreLinksFromDictionary(_typeLinks, resultMetadata.Types);

            return resultMetadata;
        }

        private void MergeTypeToMetadata(DMetadata metadata, MType type)
        {
            // Types whose Kind is neither User nor System are not merged.
            switch (type.Kind)
            {
                case TypeKind.User:
                    MergeUserType(metadata, type);
                    break;
                case TypeKind.System:
                    MergeSystemType(metadata, type);
                    break;
            }
        }

        private void MergeSystemType(DMetadata metadata, MType type)
        {
            // Names match ignoring case; a system type absent from the current metadata is not
            // added, and only Title is taken from a matching one.
            var currentType = metadata.Types.FirstOrDefault(ct => ct.Name.Equals(type.Name, StringComparison.OrdinalIgnoreCase));
            if (currentType == null)
            {
                return;
            }

            currentType.Title = type.Title;
        }

        private void MergeUserType(DMetadata metadata, MType type)
        {
            var currentType = metadata.Types.FirstOrDefault(ct => ct.Name.Equals(type.Name, StringComparison.OrdinalIgnoreCase));
            if (currentType == null)
            {
                // A new user type gets an Id from Next over the Ids already in the result, and the
                // incoming object itself is added.
                type.Id = metadata.Types.Next(t => t.Id);
                metadata.Types.Add(type);
                _addedTypes.Add(type.Title);
                return;
            }

            if (currentType.Kind == TypeKind.System)
            {
                // Throwing leaves titles recorded earlier in this Import in the tracking lists
                // until the next Import clears them.
                throw new InvalidOperationException("System type can not be replaced with User type");
            }

            var resultType = MergeType(currentType, type);
            // The replaced type moves to the end of the list and carries the Sort of the incoming
            // type.
            metadata.Types.Remove(currentType);
            metadata.Types.Add(resultType);
            _updatesTypes.Add(resultType.Title);
        }

        private static void ReindexSortOrder(List<MType> types)
        {
            // User types get consecutive Sort values from 0 while system types keep theirs; a
            // value is skipped when the first type found with it is a system type. For example,
            // with a system type at 1 and user types at 5 and 9, the user types become 0 and 2.
            var index = -1;
            // ToList fixes the order before any Sort is changed.
            foreach (var type in types.OrderBy(x => x.Sort).ToList())
            {
                if (type.Kind == TypeKind.System)
                    continue;
                
                var sort = index + 1;
                MType existSystemType;

                while ((existSystemType = types.FirstOrDefault(x => x.Sort == sort)) != null
                    && existSystemType.Kind == TypeKind.System)
                {
                    sort++;
                }

                type.Sort = sort;
                index = sort;
            }
        }

        private static void SaveLinksToDictionary(IDictionary<string, IList<string>> dictionary, IEnumerable<MType> types)
        {
            var typesList = types.ToList();
            foreach (var type in typesList)
            {
                var childrenNamesList = new List<string>();
                foreach (var childId in type.Children)
                {
                    // Child Ids are looked up only in the same set, and Ids with no matching type
                    // are dropped.
                    var child = typesList.FirstOrDefault(t => t.Id == childId);
                    if (child != null)
                    {
                        childrenNamesList.Add(child.Name);
                    }
                }

                MergeChildren(dictionary, type, childrenNamesList);
            }
        }

        private static void MergeChildren(IDictionary<string, IList<string>> dictionary, MType type, List<string> children)
        {
            IList<string> childrenNames;
            if (dictionary.TryGetValue(type.Name, out childrenNames))
            {
                foreach (var child in children.Where(item => !childrenNames.Contains(item)))
                {
                    childrenNames.Add(child);
                }
            }
            else
            {
                // The list itself is stored, so later calls for the same name add to it.
                dictionary.Add(type.Name, children);
            }
        }

        private static void RestoreLinksFromDictionary(IDictionary<string, IList<string>> dictionary, IEnumerable<MType> types)
        {
            var typesList = types.ToList();
            foreach (var type in typesList)
            {
                IList<string> childrenNames;
                // Types with no entry keep their Children untouched; the others get the result Ids
                // of types bearing the stored names, and names with no such type are dropped.
                if (dictionary.TryGetValue(type.Name, out childrenNames))
                {
                    type.Children.Clear();
                    foreach (var childName in childrenNames)
                    {
                        // Unlike the type lookups in the merge, this name match is case-sensitive.
                        var child = typesList.FirstOrDefault(t => t.Name.Equals(childName));
                        if (child != null)
                        {
                            type.Children.Add(child.Id);
                        }
                    }
                }
            }
        }

        private static MType MergeType(MType currentType, MType newType)
        {
            // The result is the incoming definition with the current Id kept.
            var result = newType.Clone();
            result.Id = currentType.Id;
            foreach (var attribute in currentType.Attributes)
            {
                var currentAttribute = result.Attributes.FirstOrDefault(ct => ct.Name.Equals(attribute.Name, StringComparison.OrdinalIgnoreCase));
                if (currentAttribute == null)
                {
                    // Attributes only in the current type are kept, and matched ones take the
                    // incoming definition with the current DisplaySortOrder.
                    result.Attributes.Add(attribute);
                    continue;
                }

                var resultAttribute = currentAttribute.Clone();
                resultAttribute.DisplaySortOrder = attribute.DisplaySortOrder;
                result.Attributes.Remove(currentAttribute);
                result.Attributes.Add(resultAttribute);
            }

            ReindexSortOrder(result.Attributes);

            return result;
        }

        private static void ReindexSortOrder(IEnumerable<MAttribute> attrs)
        {
            // OrderBy sorts all items before yielding the first, so rewriting DisplaySortOrder in
            // the loop does not change the order; for example 3, 7, 10 become 0, 1, 2.
            var sorted = attrs.OrderBy(t => t.DisplaySortOrder);
            var i = 0;
            foreach (var a in sorted)
            {
                a.DisplaySortOrder = i++;
            }
        }
    }
}
