using System;

namespace Welletec.Pilot.SDK.Automation
{
    /// <summary>
    /// Where an automation step is triggered. The client casts its own TriggerType (036) to this one
    /// by value, so the members keep the same values.
    /// </summary>
    [Flags]
    public enum TriggerType
    {
        None = 0,
        Client = 1,
        Server = 2,
        ServerAndClient = 3,
    }
}
