namespace Welletec.Pilot.BimUtils
{
    /// <summary>
    /// IFC entity classes that the BIM code names (solid storage filters, settings, node
    /// representation types, property set kinds).
    /// </summary>
    public enum IfcType
    {
        IfcBuildingElementProxy,
        IfcReinforcingBar,
        IfcLabel,
        IfcReal,
        IfcMaterial,
        IfcMaterialLayer,
        IfcMaterialProfile,
        IfcMaterialConstituent,
        IfcQuantityArea,
        IfcWorkPlan,
        IfcTask,
        IFCTYPEOBJECT,
        IFCTEXT,
        IFCMATERIAL,
        IFCMATERIALLAYER,
        IFCMATERIALPROFILE,
        IFCMATERIALCONSTITUENT,
        IfcSpace,
        IfcOpeningElement,
        IfcOpeningStandardCase
    }
}
