/*
 * Turns an IFC entity into a list of named property sets. GetAttributesByType switches on the
 * entity's runtime interface: work controls and tasks each get one hand-built set named
 * Pset_ElementInformation, filled from their own attributes. Products get properties and then
 * materials from the parsing context, projects get properties only, and anything else yields an
 * empty list. Optional attributes become empty strings rather than nulls, so every property built
 * here carries a value. The class also exposes shared name constants and a set of attribute names
 * to skip.
 */
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Bim.ParserCore;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimServer.ParserIfc.IfcParsingContext;
using Xbim.Common;
using Xbim.Ifc4.DateTimeResource;
using Xbim.Ifc4.GeometricModelResource;
using Xbim.Ifc4.Interfaces;
using Xbim.Ifc4.MeasureResource;
using Xbim.Ifc4.ProductExtension;
using Xbim.Ifc4.PropertyResource;
using Xbim.IO.Memory;

namespace Welletec.Pilot.Bim.ParserIfc.IfcAttributes
{
    public static class BimIfcAttributeReader
    {
        /// <summary>
        /// Entries are lowercase and the set uses the default case-sensitive string comparer, so a
        /// lookup hits only if the caller lowercases the name first: "GlobalId" misses but
        /// "globalid" hits. The field is public, static and not readonly, so an edit by any caller
        /// is seen by all others.
        /// </summary>
        public static HashSet<string> AttributesToIgnore = new HashSet<string>()
        {
            "globalid",
            "name",
            "type",
            "refelevation",
            "reflongitude",
            "reflatitude",
        };

        public const string UserDefinedHeader = "USERDEFINED";

        //name's of propertysets like in ifc-spec examples
        public const string Pset_ElementMaterials_s = "ElementMaterials";
        /// <summary>
        /// Several values differ from their constant names, e.g. Property_IfcSourceApplication
        /// holds "Created from", so compare against the constant rather than a spelled-out name.
        /// </summary>
        public const string Property_IfcSchema = "Ifc schema";
        public const string Property_IfcViewDefinition = "View definition";
        public const string Property_IfcSourceApplication = "Created from";
        public const string Property_X = "X";
        public const string Property_Y = "Y";
        public const string Property_Z = "Z";
        public const string Property_DefiningType = "Defining Type";
        public const string Property_PredefinedType = "PredefinedType";
        public const string Property_ObjectType = "ObjectType";
        public const string Property_RefElevation = "RefElevation";
        public const string Property_RefLatitude = "RefLatitude";
        public const string Property_RefLongitude = "RefLongitude";
        public const string HasPropertySets_s = "HasPropertySets";
        public const string IfcComplexDelimiter_s = "::";
        public const string Material_Name_s = "Material";
        public const string Material_Layer_Name_s = "Material Layer";
        public const string Material_Constituent_Name_s = "Material Constituent";
        public const string Material_Profile_Name_s = "Material Profile";
        public const string Pset_PostalAddress_s = "Postal Address";

        /// <summary>
        /// These defaults are given as IFC measure type names, not unit names.
        /// </summary>
        public const string DefaultAngleUnitName = "IfcPlaneAngleMeasure";
        public const string DefaultLengthUnitName = "IfcLengthMeasure";

        public const string IfcComplexTypeProperty = "IfcComplexNumber";

        public const string IfcCompoundPlaneAngleType = "IfcCompoundPlaneAngleMeasure";

        /// <summary>
        /// Builds a single five-property set from a work control. CreationDate and StartTime are
        /// converted directly, while Purpose, Duration and FinishTime fall back to an empty string
        /// when absent. The set type is IfcWorkPlan for any work control passed in, whatever its
        /// concrete class.
        /// </summary>
        private static List<ElementPropertySet> GetWorkPlanAttributes(IIfcWorkControl workPlan)
        {
            var result = new List<ElementPropertySet>();
            var propertySet = new ElementPropertySet();
            propertySet.Name = "Pset_ElementInformation";
            propertySet.Type = IfcType.IfcWorkPlan;
            // The array length must equal the highest index written below plus one, so adding a
            // property means growing this size too.
            propertySet.Properties = new ElementProperty[5];
            propertySet.Properties[0] = new ElementProperty() { Name = "CreationDate", Value = workPlan.CreationDate.ToString() };
            propertySet.Properties[1] = new ElementProperty() { Name = "StartTime", Value = workPlan.StartTime.ToString() };
            propertySet.Properties[2] = new ElementProperty() { Name = "Purpose", Value = workPlan.Purpose?.ToString() ?? string.Empty };
            propertySet.Properties[3] = new ElementProperty() { Name = "Duration", Value = workPlan.Duration?.ToString() ?? string.Empty };
            propertySet.Properties[4] = new ElementProperty() { Name = "FinishTime", Value = workPlan.FinishTime?.ToString() ?? string.Empty };
            
            result.Add(propertySet);
            return result;
        }

        private static List<ElementPropertySet> GetTaskAttributes(IIfcTask task)
        {
            var result = new List<ElementPropertySet>();
            var propertySet = new ElementPropertySet();
            propertySet.Name = "Pset_ElementInformation";
            propertySet.Type = IfcType.IfcTask;
            // TaskTime decides the array size: 21 slots when present (4 task fields plus 17 timing
            // fields), otherwise 4. This check and the later one must agree, or writes to indices
            // 4 to 20 would go out of range.
            var taskTime = task.TaskTime;
            if (taskTime != null!)
            {
                propertySet.Properties = new ElementProperty[21];
            }
            else
            {
                propertySet.Properties = new ElementProperty[4];
            }
            // Slots 0 to 3 are filled for every task; WorkMethod and Priority become empty strings
            // when unset.
            propertySet.Properties[0] = new ElementProperty() { Name = "IsMilestone", Value = task.IsMilestone.ToString() };
            propertySet.Properties[1] = new ElementProperty() { Name = "Status", Value = task.Status.ToString() };
            propertySet.Properties[2] = new ElementProperty() { Name = "WorkMethod", Value = task.WorkMethod?.ToString() ?? string.Empty };
            propertySet.Properties[3] = new ElementProperty() { Name = "Priority", Value = task.Priority?.ToString() ?? string.Empty };

            // Each timing value becomes an empty string when missing, so a task that has TaskTime
            // but no ActualStart still gets an ActualStart property, with the value "".
            if (taskTime != null!)
            {
                propertySet.Properties[4] = new ElementProperty() { Name = "DurationType", Value = taskTime.DurationType?.ToString() ?? string.Empty };
                propertySet.Properties[5] = new ElementProperty() { Name = "ScheduleDuration", Value = taskTime.ScheduleDuration?.ToString() ?? string.Empty };
                propertySet.Properties[6] = new ElementProperty() { Name = "ScheduleStart", Value = taskTime.ScheduleStart?.ToString() ?? string.Empty };
                propertySet.Properties[7] = new ElementProperty() { Name = "ScheduleFinish", Value = taskTime.ScheduleFinish?.ToString() ?? string.Empty };
                propertySet.Properties[8] = new ElementProperty() { Name = "EarlyStart", Value = taskTime.EarlyStart?.ToString() ?? string.Empty };
                propertySet.Properties[9] = new ElementProperty() { Name = "EarlyFinish", Value = taskTime.EarlyFinish?.ToString() ?? string.Empty };
                propertySet.Properties[10] = new ElementProperty() { Name = "LateStart", Value = taskTime.LateStart?.ToString() ?? string.Empty };
                propertySet.Properties[11] = new ElementProperty() { Name = "LateFinish", Value = taskTime.LateFinish?.ToString() ?? string.Empty };
                propertySet.Properties[12] = new ElementProperty() { Name = "FreeFloat", Value = taskTime.FreeFloat?.ToString() ?? string.Empty };
                propertySet.Properties[13] = new ElementProperty() { Name = "TotalFloat", Value = taskTime.TotalFloat?.ToString() ?? string.Empty };
                propertySet.Properties[14] = new ElementProperty() { Name = "IsCritical", Value = taskTime.IsCritical?.ToString() ?? string.Empty };
                propertySet.Properties[15] = new ElementProperty() { Name = "StatusTime", Value = taskTime.StatusTime?.ToString() ?? string.Empty };
                propertySet.Properties[16] = new ElementProperty() { Name = "ActualDuration", Value = taskTime.ActualDuration?.ToString() ?? string.Empty };
                propertySet.Properties[17] = new ElementProperty() { Name = "ActualStart", Value = taskTime.ActualStart?.ToString() ?? string.Empty };
                propertySet.Properties[18] = new ElementProperty() { Name = "ActualFinish", Value = taskTime.ActualFinish?.ToString() ?? string.Empty };
                propertySet.Properties[19] = new ElementProperty() { Name = "RemainingTime", Value = taskTime.RemainingTime?.ToString() ?? string.Empty };
                propertySet.Properties[20] = new ElementProperty() { Name = "Completion", Value = taskTime.Completion?.ToString() ?? string.Empty };
            }
            result.Add(propertySet);
            return result;
        }

        /// <summary>
        /// Достает общие матер-ры для любого объекта 
        /// наследника от IfcRoot
        /// </summary>
        public static List<ElementPropertySet> GetAttributesByType(IIfcRoot obj, BimParsingContext contextHelper, bool ignoreEmpty)
        {
            // A new list is returned on every call; it is empty, not null, when no case matches.
            var result = new List<ElementPropertySet> ();
            // Cases are tried in order and the first matching interface wins, so an object
            // implementing more than one of these interfaces is handled by the earliest case.
            switch (obj)
            {
                case IIfcWorkControl workControl:
                    result.AddRange(GetWorkPlanAttributes(workControl));
                    break;
                case IIfcTask task:
                    result.AddRange(GetTaskAttributes(task));
                    break;
                case IIfcProduct product:
                    // Both calls are keyed by EntityLabel, properties come before materials in the
                    // result, and ignoreEmpty is passed only to BuildProperties.
                    result.AddRange(contextHelper.BuildProperties(product.EntityLabel, ignoreEmpty));
                    result.AddRange(contextHelper.BuildMaterials(product.EntityLabel));
                    break;
                // Projects get properties but no materials.
                case IIfcProject project:
                    result.AddRange(contextHelper.BuildProperties(project.EntityLabel, ignoreEmpty));
                    break;
            }
            return result;
        }
    }
}
