/*
 * Holds, as immutable values, an inherited attribute, its type and the object it is inherited
 * from. A non-null instance on a card control view model is what IsInherited checks.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.ClientCore.Extensions;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.ClientCore.ObjectCard.Tools
{
    public class InheritedAttributeInfo : PropertyChangedBase
    {
        public InheritedAttributeInfo(INAttribute inheritedAttribute, INType inheritedAttributeType, IObject inheritanceSource)
        {
            InheritedAttribute = inheritedAttribute;
            InheritedAttributeType = inheritedAttributeType;
            InheritanceSource = inheritanceSource;
        }

        public INAttribute InheritedAttribute { get; }
        public INType InheritedAttributeType { get; }
        public IObject InheritanceSource { get; }
    }
}
