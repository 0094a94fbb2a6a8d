/*
 * Validates a proposed metadata set against the metadata already held, throwing a
 * PilotServerException at the first rule broken. Check first runs the whole-set id rules, then
 * calls each narrower check in a fixed order, so the reported message depends on that order. The
 * checks read the two metadata objects without changing them. Deleted types stay in the id rules
 * but are skipped by the per-type duplicate checks.
 */
using Welletec.Pilot.DataClasses;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Welletec.Pilot.Server
{
    internal static class MetadataValidator
    {
        public static void Check(DMetadata newMetadata, DMetadata localMetadata)
        {
            // A type id present locally but absent from the new set fails, so types can be marked
            // deleted but never dropped from the list.
            if (localMetadata.Types.Select(t => t.Id).Except(newMetadata.Types.Select(t => t.Id)).Any())
            {
                throw new PilotServerException("It is impossible to permanently remove the MType");
            }
            // Sorted ids must be consecutive: 0,1,2,3 passes, 0,1,2,4 fails; an empty type list
            // throws from First inside IsSequential.
            if (!newMetadata.Types.Select(t => t.Id).OrderBy(k => k).IsSequential())
            {
                throw new PilotServerException("Sequential of MType's id is wrong");
            }
            // Only the largest child id across all types is compared with the largest type id, for
            // example ids 0 to 5 with a child 7 fail; DefaultIfEmpty yields 0 when no type has
            // children.
            if (newMetadata.Types.SelectMany(t => t.Children).DefaultIfEmpty().Max() > newMetadata.Types.Select(t => t.Id).Max())
            {
                throw new PilotServerException("MType Children contains wrong id");
            }
            
            CheckDublicateTypes(newMetadata);
            CheckDublicateAttributes(newMetadata);
            CheckDuplicatedChildrenTypes(newMetadata);
            CheckSystemTypes(newMetadata, localMetadata);
            CheckRootType(newMetadata, localMetadata);
            CheckDuplicatedUserStates(newMetadata);
            CheckDuplicatedAutomationScripts(newMetadata);
            CheckDuplicatedStateMachines(newMetadata);
        }

        /// <summary>
        /// Names of non-deleted types must differ ignoring case under the current culture, and
        /// their Sort values must all be distinct.
        /// </summary>
        private static void CheckDublicateTypes(DMetadata newMetadata)
        {
            var typeNames = newMetadata.Types.Where(t => !t.IsDeleted).Select(t => t.Name.ToLower(CultureInfo.CurrentCulture)).ToList();
            if (typeNames.Distinct().Count() != typeNames.Count())
            {
                // Reached only when a duplicate exists, so this loop always throws, naming the
                // first repeated name in lowercase.
                foreach (var typeName in typeNames)
                {
                    if (typeNames.Count(x => x == typeName) > 1)
                    {
                        throw new PilotServerException("Type " + typeName + " is duplicated");
                    }
                }
            }
            var sorting = newMetadata.Types.Where(t => !t.IsDeleted).Select(t => t.Sort).ToList();
            if (sorting.Distinct().Count() != sorting.Count())
            {
                throw new PilotServerException("MType Sort contains duplicates");
            }
        }

        /// <summary>
        /// Attribute names need only be unique within one non-deleted type; two types may each have
        /// an attribute of the same name.
        /// </summary>
        private static void CheckDublicateAttributes(DMetadata newMetadata)
        {
            foreach (var type in newMetadata.Types.Where(t => !t.IsDeleted))
            {
                var attributeNames = type.Attributes.Select(a => a.Name.ToLower(CultureInfo.CurrentCulture)).ToList();
                if (attributeNames.Distinct().Count() != attributeNames.Count())
                {
                    foreach (var attributeName in attributeNames)
                    {
                        if (attributeNames.Count(x => x == attributeName) > 1)
                        {
                            throw new PilotServerException("Attribute " + attributeName + " is duplicated");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Compares the distinct count of a type's child ids with the full count, so listing one
        /// child id twice fails.
        /// </summary>
        private static void CheckDuplicatedChildrenTypes(DMetadata newMetadata)
        {
            foreach (var type in newMetadata.Types.Where(t => !t.IsDeleted))
            {
                if (type.Children.Distinct().Count() != type.Children.Count)
                {
                    throw new PilotServerException("Type " + type.Title + " has duplicated children types");
                }
            }
        }

        /// <summary>
        /// A null automation config is skipped; script names are compared exactly, so names
        /// differing only in case count as different.
        /// </summary>
        private static void CheckDuplicatedAutomationScripts(DMetadata metadata)
        {
            if (metadata.AutomationConfig != null)
            {
                if (metadata.AutomationConfig.GroupBy(x => x.Name).Any(group => group.Count() > 1))
                {
                    throw new PilotServerException("Automation scripts contains duplicates");
                }
            }
        }

        /// <summary>
        /// State machines are checked for repeated titles first and repeated ids second, so a
        /// machine repeated in both reports the title message.
        /// </summary>
        private static void CheckDuplicatedStateMachines(DMetadata metadata)
        {
            if (metadata.StateMachines.GroupBy(x => x.Title).Any(group => group.Count() > 1))
            {
                throw new PilotServerException("State machines contains duplicates by name");
            }
            if (metadata.StateMachines.GroupBy(x => x.Id).Any(group => group.Count() > 1))
            {
                throw new PilotServerException("State machines contains duplicates by id");
            }
        }

        /// <summary>
        /// Unlike type names, state names are lowercased with the invariant culture, so the result
        /// does not depend on the server culture.
        /// </summary>
        private static void CheckDuplicatedUserStates(DMetadata metadata)
        {
            var stateNames = metadata.UserStates.Select(t => t.Name.ToLower(CultureInfo.InvariantCulture)).ToList();
            if (stateNames.Distinct().Count() != stateNames.Count())
            {
                foreach (string stateName in stateNames)
                {
                    if (stateNames.Count(x => x == stateName) > 1)
                    {
                        throw new PilotServerException("User state " + stateName + " is duplicated");
                    }
                }
            }
        }

        /// <summary>
        /// Type id 0 is taken as the root in both sets, and First throws if either lacks it. Adding
        /// a system type to the root's children is judged from the new set and removing one from
        /// the local set: local children {2,3} and new {2,5} look up 5 in the new types and 3 in
        /// the local ones.
        /// </summary>
        private static void CheckRootType(DMetadata newMetadata, DMetadata localMetadata)
        {
            var localRoot = localMetadata.Types.First(x => x.Id == 0);
            var newRoot = newMetadata.Types.First(x => x.Id == 0);

            foreach (var typeId in newRoot.Children.Except(localRoot.Children))
            {
                if (newMetadata.Types.First(x => x.Id == typeId).Kind == TypeKind.System)
                {
                    throw new PilotServerException("System type MayBeRoot can not be changed");
                }
            }

            foreach (var typeId in localRoot.Children.Except(newRoot.Children))
            {
                if (localMetadata.Types.First(x => x.Id == typeId).Kind == TypeKind.System)
                {
                    throw new PilotServerException("System type MayBeRoot can not be changed");
                }
            }
        }

        /// <summary>
        /// Each local system type is matched in the new set by exact name, so renaming it fails as
        /// a removal, and then each listed property must be unchanged.
        /// </summary>
        static void CheckSystemTypes(DMetadata newMetadata, DMetadata localMetadata)
        {
            foreach (var localType in localMetadata.Types.Where(x => x.Kind == TypeKind.System))
            {
                var type = newMetadata.Types.FirstOrDefault(x => x.Name == localType.Name);
                if (type == null)
                {
                    throw new PilotServerException("System type can not be removed");
                }
                if (type.Id != localType.Id)
                {
                    throw new PilotServerException("System type Id can not be changed");
                }
                if (type.Kind != localType.Kind)
                {
                    throw new PilotServerException("System type Kind can not be changed");
                }
                if (type.IsService != localType.IsService)
                {
                    throw new PilotServerException("System type IsService can not be changed");
                }
                if (type.IsMountable != localType.IsMountable)
                {
                    throw new PilotServerException("System type IsMountable can not be changed");
                }
                if (type.IsDeleted != localType.IsDeleted)
                {
                    throw new PilotServerException("System type IsDeleted can not be changed");
                }
                if (type.HasFiles != localType.HasFiles)
                {
                    throw new PilotServerException("System type HasFiles can not be changed");
                }
                // Whether child id 1 is present must be the same before and after; other children
                // of a system type may change.
                if (localType.Children.Contains(1) != type.Children.Contains(1))
                {
                    throw new PilotServerException("System type MayIncludeSmartFolders can not be changed");
                }
                CheckSystemAttributes(type.Attributes, localType.Attributes);
            }
        }

        /// <summary>
        /// Each local attribute must still exist under the same name with the listed properties
        /// unchanged; new attributes may be added freely.
        /// </summary>
        private static void CheckSystemAttributes(IList<MAttribute> newAttributes, IEnumerable<MAttribute> localAttributes)
        {
            foreach (var localAttr in localAttributes)
            {
                var attr = newAttributes.FirstOrDefault(a => a.Name == localAttr.Name);
                if (attr == null)
                {
                    throw new PilotServerException("System type Attributes can not be removed");
                }
                if (attr.Configuration != localAttr.Configuration)
                {
                    throw new PilotServerException("System attribute Configuration can not be changed");
                }
                if (attr.DisplayHeight != localAttr.DisplayHeight)
                {
                    throw new PilotServerException("System attribute DisplayHeight can not be changed");
                }
                if (attr.DisplaySortOrder != localAttr.DisplaySortOrder)
                {
                    throw new PilotServerException("System attribute DisplaySortOrder can not be changed");
                }
                if (attr.IsService != localAttr.IsService)
                {
                    throw new PilotServerException("System attribute IsService can not be changed");
                }
                if (attr.Obligatory != localAttr.Obligatory)
                {
                    throw new PilotServerException("System attribute Obligatory can not be changed");
                }
                if (attr.ShowInTree != localAttr.ShowInTree)
                {
                    throw new PilotServerException("System attribute ShowInTree can not be changed");
                }
                if (attr.Type != localAttr.Type)
                {
                    throw new PilotServerException("System attribute Type can not be changed");
                }
            }
        }
    }
}
