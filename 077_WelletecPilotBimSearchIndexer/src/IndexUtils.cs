/*
 * Builds the common-properties set that is indexed for every model element, and picks one of two
 * layouts by node type. GetCommonProperties is the entry point. Nodes recognised as other 3D
 * models go to a reduced layout, and all other nodes get the full IFC layout. Both layouts use the
 * same category name, so the index files them under one category whichever layout was chosen.
 */
using System;
using Welletec.Pilot.Bim.Search.SDK;
using Welletec.Pilot.BimUtils;

namespace Welletec.Pilot.Bim.Search.Indexer
{
    public class IndexUtils
    {
        public static ElementPropertySet GetCommonProperties(IfcNode node, Guid modelPartId, string modelPartName)
        {
            // The type is checked against the BimOther3DModelNames list and also against the
            // literal "Other3DModel", so either match takes the reduced path.
            if (BimOther3DModelNames.IsTypeNameExists(node.Type) || node.Type == "Other3DModel")
            {
                return GetCommonPropertiesForOther3DModels(node, modelPartId, modelPartName);
            }

            // Full layout has seven properties. The node's Guid appears twice, once converted to
            // IFC's compact GlobalId form and once as the plain Guid, and the parent's Guid is
            // included as well.
            var set = new ElementPropertySet { Name = PropertyNames.CommonPropertiesCategory };
            var elementProperties = new System.Collections.Generic.List<ElementProperty>
            {
                new ElementProperty {Name = PropertyNames.ModelPartId, Value = modelPartId},
                new ElementProperty {Name = PropertyNames.ModelPartName, Value = modelPartName},
                new ElementProperty {Name = PropertyNames.GlobalId, Value = IfcGuid.ToIfcGuid(node.Guid)},
                new ElementProperty {Name = PropertyNames.GlobalIdReadable, Value = node.Guid},
                new ElementProperty {Name = PropertyNames.Name, Value = node.Name},
                new ElementProperty {Name = PropertyNames.Type, Value = node.GetTypeValue()},
                new ElementProperty {Name = PropertyNames.ParentId, Value = node.ParentGuid}
            };
            set.Properties = elementProperties.ToArray();

            return set;
        }

        private static ElementPropertySet GetCommonPropertiesForOther3DModels(IfcNode node, Guid modelPartId, string modelPartName)
        {
            // Reduced layout has five properties. The raw Guid goes under the literal name "Id"
            // instead of the GlobalId names, and there is no IFC-form id and no parent id.
            var set = new ElementPropertySet { Name = PropertyNames.CommonPropertiesCategory };
            var elementProperties = new System.Collections.Generic.List<ElementProperty>
            {
                new ElementProperty {Name = PropertyNames.ModelPartId, Value = modelPartId},
                new ElementProperty {Name = PropertyNames.ModelPartName, Value = modelPartName},
                new ElementProperty {Name = "Id", Value = node.Guid},
                new ElementProperty {Name = PropertyNames.Name, Value = node.Name},
                new ElementProperty {Name = PropertyNames.Type, Value = node.GetTypeValue()}
            };
            set.Properties = elementProperties.ToArray();

            return set;
        }
    }
}
