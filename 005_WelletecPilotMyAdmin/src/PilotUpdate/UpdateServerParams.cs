using System;

namespace Welletec.Pilot.MyAdmin.PilotUpdate
{
    /// <summary>
    /// The update server's parameters as the settings keep them (IUpdateServerSettingsStore), one
    /// of the types MyAdmin's settings may hold.
    /// </summary>
    [Serializable]
    public class UpdateServerParams
    {
    }
}
