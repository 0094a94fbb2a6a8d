using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using System.Linq;

namespace Welletec.Pilot.ProjectionsRepository
{
    public static class InhreritedAttributeExtensions
    {
        /// <summary>
        /// Returns true only when the configuration, the attribute on the parent type, the ancestor
        /// object and its value are all found. On each false path the outs set before the failure
        /// keep their values. For example, a missing ancestor leaves parentType set and gives a
        /// null-wrapping DValue.
        /// </summary>
        public static bool TryGetInheritedAttributeValue(
            this INAttribute inheritedAttribute,
            IObject parent,
            out DValue parentAttrValue,
            out IObject inheritanceSource,
            out INType parentType,
            out MAttribute fakeAttribute)
        {
            fakeAttribute = null;
            parentType = null;
            parentAttrValue = null;
            inheritanceSource = null;
            if (parent is null)
                return false;

            var repository = parent.GetRepository();
            var configuration = inheritedAttribute.ParsedConfiguration().InheritedAttributeConfiguration;
            if (configuration is null)
                return false;

            parentType = repository.GetType(configuration.TypeId);
            var parentAttr = parentType.Attributes.FirstOrDefault(x => x.Name == configuration.AttributeName);
            if (parentAttr is null)
                return false;

            inheritanceSource = FindParentOfType(parent, configuration.TypeId);
            if (inheritanceSource is null)
            {
                parentAttrValue = DValue.GetDValue(null);
                return false;
            }

            if (!inheritanceSource.Attributes.TryGetValue(parentAttr.Name, out parentAttrValue))
            {
                parentAttrValue = DValue.GetDValue(null);
                return false;
            }

            // The clone keeps the ancestor attribute's definition but takes the title, name,
            // obligatory flag, group, joining and sort order of the inheriting attribute.
            fakeAttribute = parentAttr.Clone();
            fakeAttribute.Title = inheritedAttribute.Title;
            fakeAttribute.Name = inheritedAttribute.Name;
            fakeAttribute.Obligatory = inheritedAttribute.Obligatory;
            fakeAttribute.GroupTitle = inheritedAttribute.GroupTitle;
            fakeAttribute.JoinWithPrevious = inheritedAttribute.JoinWithPrevious;
            fakeAttribute.DisplaySortOrder = inheritedAttribute.DisplaySortOrder;

            return true;
        }

        /// <summary>
        /// The search starts with the given object itself, not its parent. It returns null once the
        /// chain of Parent links runs out without a type match.
        /// </summary>
        private static IObject FindParentOfType(IObject parent, int typeId)
        {
            if (parent is null)
                return null;
            if (parent.Type.Id == typeId)
                return parent;
            return FindParentOfType(parent.Parent, typeId);
        }
    }
}
