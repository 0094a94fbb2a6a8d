/*
 * Bit flags for where a trigger applies, written to and read from JSON through a custom converter.
 */
using System;
using Newtonsoft.Json;

namespace Welletec.Pilot.AutomationScripts
{
    [JsonConverter(typeof(AutomationScriptJsonConverter))]
    [Flags]
    public enum TriggerType
    {
        None = 0,
        Client = 1,
        Server = 2,
        /// <summary>
        /// The bitwise OR of Client and Server, 1 | 2.
        /// </summary>
        ServerAndClient = 3,
    }
}
