namespace Welletec.Pilot.BimUtils
{
    /// <summary>
    /// IFC class names as IfcNode.Type holds them.
    /// </summary>
    public static class IfcClasses
    {
        public const string IfcProject = "IfcProject";
    }
}
