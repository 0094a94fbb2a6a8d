/*
 * Element book auto-fill settings: parent type names, a value source and a trigger type.
 */
using System.Collections.Generic;
using Welletec.Pilot.DataClasses.Configuration.ElementBook;

namespace Welletec.Pilot.SDK
{
    public interface IElementBookAutoFill
    {
        List<string> ParentTypeNames { get; }
        AutoFillValueSource ValueSource { get; }
        AutoFillTriggerType TriggerType { get; }
    }
}
