namespace Welletec.Pilot.BimConverters.Core
{
    public static class Constants
    {
        /// <summary>
        /// The name the BIM server registers its command handlers under on the Pilot server
        /// (commands "INTERFACE_Pilot-BIM-Server").
        /// </summary>
        public const string BimServerName = "Pilot-BIM-Server";
    }
}
