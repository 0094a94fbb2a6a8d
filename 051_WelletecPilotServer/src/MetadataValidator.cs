/*
 * Rejects a proposed metadata set that would break rules against itself or against the current
 * local metadata, throwing PilotServerException at the first rule broken. Check first tests type
 * ids across both sets, then runs the named checks in a fixed order, so only the first failure is
 * reported. The checks cover unique names, sort values, children, user states, scripts and state
 * machines. They also keep system types and their attributes unchanged and stop system types from
 * being added to or removed from the root type's children.
 */
using System.Linq;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server
{
    internal static class MetadataValidator
    {
        public static void Check(DMetadata newMetadata, DMetadata localMetadata)
        {
            // A type id present locally but missing from the new set throws: local ids {0, 1, 2}
            // against new ids {0, 1} leaves 2 and fails.
            if (localMetadata.Types.Select(t => t.Id).Except(newMetadata.Types.Select(t => t.Id)).Any())
                throw new PilotServerException("It is impossible to permanently remove the MType");

            // Sorted ids must be consecutive, so {0, 1, 3} fails at 3 and a repeated id fails
            // because the step is zero; an empty type list throws from First inside IsSequential.
            if (!newMetadata.Types.Select(t => t.Id).OrderBy(k => k).IsSequential())
                throw new PilotServerException("Sequential of MType's id is wrong");

            // The highest child id may not exceed the highest type id; DefaultIfEmpty(0) makes a
            // metadata set with no children compare 0.
            if (newMetadata.Types.SelectMany(t => t.Children).DefaultIfEmpty(0).Max() >
                newMetadata.Types.Select(t => t.Id).Max())
                throw new PilotServerException("MType Children contains wrong id");

            // These run in this order, so a later check only runs when every earlier one passed.
            CheckDublicateTypes(newMetadata);
            CheckDublicateAttributes(newMetadata);
            CheckDuplicatedChildrenTypes(newMetadata);
            CheckSystemTypes(newMetadata, localMetadata);
            CheckRootType(newMetadata, localMetadata);
            CheckDuplicatedUserStates(newMetadata);
            CheckDuplicatedAutomationScripts(newMetadata);
            CheckDuplicatedStateMachines(newMetadata);
        }

        private static void CheckDublicateTypes(DMetadata newMetadata)
        {
            // Deleted types are ignored, and names are lowercased with the current culture so
            // "Doc" and "doc" count as duplicates.
            var typeNames = newMetadata.Types
                .Where(t => !t.IsDeleted)
                .Select(t => t.Name.ToLower(System.Globalization.CultureInfo.CurrentCulture))
                .ToList();

            // The inner loop runs only when a duplicate exists and throws on the first repeated
            // name in list order.
            if (typeNames.Distinct().Count() != typeNames.Count)
            {
                foreach (var typeName in typeNames)
                {
                    if (typeNames.Count(x => x == typeName) > 1)
                        throw new PilotServerException($"Type {typeName} is duplicated");
                }
            }

            // Sort values of non-deleted types must also be unique.
            var typeSorts = newMetadata.Types
                .Where(t => !t.IsDeleted)
                .Select(t => t.Sort)
                .ToList();

            if (!(typeSorts.Distinct().Count() == typeSorts.Count))
                throw new PilotServerException("MType Sort contains duplicates");
        }

        private static void CheckDublicateAttributes(DMetadata newMetadata)
        {
            // Attribute names are compared within one type only, ignoring case, so two types may
            // share an attribute name.
            foreach (var type in newMetadata.Types.Where(t => !t.IsDeleted))
            {
                var attributeNames = type.Attributes
                    .Select(a => a.Name.ToLower(System.Globalization.CultureInfo.CurrentCulture))
                    .ToList();

                if (attributeNames.Distinct().Count() != attributeNames.Count)
                {
                    foreach (var attributeName in attributeNames)
                    {
                        if (attributeNames.Count(x => x == attributeName) > 1)
                            throw new PilotServerException($"Attribute {attributeName} is duplicated");
                    }
                }
            }
        }

        private static void CheckDuplicatedChildrenTypes(DMetadata newMetadata)
        {
            foreach (var type in newMetadata.Types.Where(t => !t.IsDeleted))
            {
                // Child ids must be unique within each non-deleted type; the message names the
                // type by Title.
                if (type.Children.Distinct().Count() != type.Children.Count)
                    throw new PilotServerException($"Type {type.Title} has duplicated children types");
            }
        }

        private static void CheckDuplicatedAutomationScripts(DMetadata metadata)
        {
            // A null AutomationConfig skips this check; names are compared with the default
            // comparer, so case matters.
            if (metadata.AutomationConfig != null &&
                metadata.AutomationConfig.GroupBy(x => x.Name).Any(group => group.Count() > 1))
                throw new PilotServerException("Automation scripts contains duplicates");
        }

        private static void CheckDuplicatedStateMachines(DMetadata metadata)
        {
            // Titles are checked before ids, so a set failing both reports the title duplicate.
            if (metadata.StateMachines.GroupBy(x => x.Title).Any(group => group.Count() > 1))
                throw new PilotServerException("State machines contains duplicates by name");

            if (metadata.StateMachines.GroupBy(x => x.Id).Any(group => group.Count() > 1))
                throw new PilotServerException("State machines contains duplicates by id");
        }

        private static void CheckDuplicatedUserStates(DMetadata metadata)
        {
            // User state names are lowercased with the invariant culture, unlike type and
            // attribute names, which use the current culture.
            var typeNames = metadata.UserStates
                .Select(t => t.Name.ToLower(System.Globalization.CultureInfo.InvariantCulture))
                .ToList();

            if (typeNames.Distinct().Count() != typeNames.Count)
            {
                foreach (var stateName in typeNames)
                {
                    if (typeNames.Count(x => x == stateName) > 1)
                        throw new PilotServerException($"User state {stateName} is duplicated");
                }
            }
        }

        private static void CheckRootType(DMetadata newMetadata, DMetadata localMetadata)
        {
            // Both sets must contain a type with id 0, or First throws.
            var localRootType = localMetadata.Types.First(x => x.Id == 0);
            var newRootType = newMetadata.Types.First(x => x.Id == 0);
            // With local root children {2, 3} and new {3, 5}, type 5 is added and type 2 removed;
            // either throws if its type is a system type.
            var addedTypeIds = newRootType.Children.Except(localRootType.Children);
            foreach (var typeId in addedTypeIds)
            {
                // Added children are looked up in the new set, removed ones in the local set, and
                // First throws if no type has that id.
                var newType = newMetadata.Types.First(x => x.Id == typeId);
                if (newType.Kind == TypeKind.System)
                    throw new PilotServerException("System type MayBeRoot can not be changed");
            }

            var removedTypeIds = localRootType.Children.Except(newRootType.Children);
            foreach (var typeId in removedTypeIds)
            {
                var localType = localMetadata.Types.First(x => x.Id == typeId);
                if (localType.Kind == TypeKind.System)
                    throw new PilotServerException("System type MayBeRoot can not be changed");
            }
        }

        private static void CheckSystemTypes(DMetadata newMetadata, DMetadata localMetadata)
        {
            // System types are matched by Name, so a renamed system type counts as removed.
            foreach (var localType in localMetadata.Types.Where(x => x.Kind == TypeKind.System))
            {
                var newType = newMetadata.Types.FirstOrDefault(x => x.Name == localType.Name);
                if (newType == null)
                    throw new PilotServerException("System type can not be removed");
                if (newType.Id != localType.Id)
                    throw new PilotServerException("System type Id can not be changed");
                if (newType.Kind != localType.Kind)
                    throw new PilotServerException("System type Kind can not be changed");
                if (newType.IsService != localType.IsService)
                    throw new PilotServerException("System type IsService can not be changed");
                if (newType.IsMountable != localType.IsMountable)
                    throw new PilotServerException("System type IsMountable can not be changed");
                if (newType.IsDeleted != localType.IsDeleted)
                    throw new PilotServerException("System type IsDeleted can not be changed");
                if (newType.HasFiles != localType.HasFiles)
                    throw new PilotServerException("System type HasFiles can not be changed");
                // Whether child id 1 is allowed must stay the same as before.
                if (localType.Children.Contains(1) != newType.Children.Contains(1))
                    throw new PilotServerException("System type MayIncludeSmartFolders can not be changed");
                CheckSystemAttributes(newType.Attributes, localType.Attributes);
            }
        }

        private static void CheckSystemAttributes(IList<MAttribute> newAttributes, IEnumerable<MAttribute> localAttributes)
        {
            // Only local attributes are walked, so attributes that exist only in the new set pass;
            // each local one is matched by exact Name, and several of its properties must stay
            // equal.
            foreach (var localAttr in localAttributes)
            {
                var newAttr = newAttributes.FirstOrDefault(a => a.Name == localAttr.Name);
                if (newAttr == null)
                    throw new PilotServerException("System type Attributes can not be removed");
                if (newAttr.Configuration != localAttr.Configuration)
                    throw new PilotServerException("System attribute Configuration can not be changed");
                if (newAttr.DisplayHeight != localAttr.DisplayHeight)
                    throw new PilotServerException("System attribute DisplayHeight can not be changed");
                if (newAttr.DisplaySortOrder != localAttr.DisplaySortOrder)
                    throw new PilotServerException("System attribute DisplaySortOrder can not be changed");
                if (newAttr.IsService != localAttr.IsService)
                    throw new PilotServerException("System attribute IsService can not be changed");
                if (newAttr.Obligatory != localAttr.Obligatory)
                    throw new PilotServerException("System attribute Obligatory can not be changed");
                if (newAttr.ShowInTree != localAttr.ShowInTree)
                    throw new PilotServerException("System attribute ShowInTree can not be changed");
                if (newAttr.Type != localAttr.Type)
                    throw new PilotServerException("System attribute Type can not be changed");
            }
        }
    }
}
