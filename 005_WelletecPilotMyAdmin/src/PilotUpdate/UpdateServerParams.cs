using System;

namespace Welletec.Pilot.MyAdmin.PilotUpdate
{
    /// <summary>
    /// The update server's parameters as the settings keep them (IUpdateServerSettingsStore,
    /// ApplicationSettings.UpdateServerSettings): whether updates come from the beta channel too.
    /// </summary>
    [Serializable]
    public class UpdateServerParams
    {
        public bool CheckBetaChannel { get; set; }
    }
}
