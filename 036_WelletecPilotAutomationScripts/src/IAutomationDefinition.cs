/*
 * Describes an automation: its script name and trigger type, plus filters on attribute names,
 * user-state and object-state transitions, org unit kind changes, item change kind, file-body-only
 * changes, version actualization and file extensions. It also holds the list of activities it
 * runs.
 */
using Welletec.Pilot.DataClasses;
using System.Collections.Generic;

namespace Welletec.Pilot.AutomationScripts
{
    public interface IAutomationDefinition : IAutomationEntity
    {
        string ScriptName { get; }
        TriggerType TriggerType { get; }
        List<string> AttributeNames { get; }
        List<string> StatesFrom { get; }
        List<string> StatesTo { get; }
        List<ObjectState> ObjectStatesFrom { get; }
        List<ObjectState> ObjectStatesTo { get; }
        OrgUnitKind? OldOrgUnitKind { get; }
        OrgUnitKind? NewOrgUnitKind { get; }
        ItemChangeKind? ItemChangeKind { get; }
        bool? FileBodyChangeOnly { get; }
        bool? IsVersionActualized { get; }
        List<IAutomationActivity> Activities { get; }
        List<string> FileExtensions { get; }
    }
}
