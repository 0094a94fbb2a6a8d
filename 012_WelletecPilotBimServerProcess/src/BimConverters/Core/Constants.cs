namespace Welletec.Pilot.BimConverters.Core
{
    public static class Constants
    {
        /// <summary>
        /// The name the BIM server registers its command handlers under on the Pilot server
        /// (commands "INTERFACE_Pilot-BIM-Server").
        /// </summary>
        public const string BimServerName = "Pilot-BIM-Server";

        /// <summary>
        /// The name of the CAD farm server's command handlers, in the BIM server's style; the viewer
        /// (041 ProcessingServerCommands) sends a repeat or forced processing named so as
        /// "pilot.cadfarm.file.process". No CAD farm server is in the source.
        /// </summary>
        public const string CadFarmName = "Pilot-CAD-Farm-Server";
    }
}
