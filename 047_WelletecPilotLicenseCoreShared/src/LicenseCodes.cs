/*
 * Assigns fixed integer codes to licensed products: core products use 90 to 116, plugins use 600
 * and above, and 0 means undefined.
 */
namespace Welletec.Pilot.LicenseCoreShared
{
    /// <summary>
    /// These are const fields, so their values are copied into every referencing assembly at
    /// compile time, and renumbering one needs those assemblies rebuilt.
    /// </summary>
    public static class LicenseCodes
    {
        /// <summary>
        /// Zero is also default(int), so an int field that was never set reads as UNDEFINED.
        /// </summary>
        public const int UNDEFINED = 0;
        public const int PILOT_BIM = 90;
        public const int PILOT_BIM_SERVER = 91;
        public const int CAD_FARM = 92;
        public const int PILOT_ICE = 100;
        public const int PILOT_ECM = 101;
        public const int PILOT_STORAGE = 102;
        public const int PILOT_ENTERPRISE = 103;
        public const int RENGA_ARCHITECTURE = 104;
        public const int RENGA_STRUCTURE = 105;
        public const int _8D = 106;
        public const int _8D_PROF = 107;
        public const int RENGA_MEP = 108;
        public const int _8D_V4 = 109;
        public const int RENGA = 110;
        public const int PILOT_SEARCH_SERVER = 111;
        public const int PILOT_FLY = 112;
        public const int RENGA_STANDARD = 113;
        public const int RENGA_PROFESSIONAL = 114;
        public const int PILOT_COMPONENT_KIT = 115;
        public const int PILOT_SIGN_SERVER = 116;

        /// <summary>
        /// PLUGIN_START is 500, below every plugin code listed here, which begin at 600; no codes
        /// between 116 and 600 are assigned here.
        /// </summary>
        public const int PLUGIN_START = 500;
        public const int PLUGIN_RPM = 600;
        public const int PLUGIN_KSR_ARCHIVE = 601;
        public const int PLUGIN_KSR_CREATE_RI = 602;
        public const int PLUGIN_KSR_INTEGRATION_WITH_AUTOCAD = 605;
        public const int PLUGIN_KSR_COPY_TO_STORAGE = 606;
        public const int PLUGIN_KSR_INTEGRATOR_KOMPAS = 607;
        public const int PLUGIN_RPM_ENTERPRISE = 608;
        public const int PLUGIN_KSR_EXPORT_TO_PDF_KRS = 609;
        /// <summary>
        /// The plugin numbers skip 603, 604, 610 and 611, and none of those values is assigned
        /// here.
        /// </summary>
        public const int PLUGIN_RPM_TASK_EXECUTION = 612;
        public const int PLUGIN_PDF_TO_XPS = 613;
        public const int PLUGIN_KSR_EMAIL_NOTIFICATIONS = 614;
        public const int PLUGIN_URAL_POSTING_SHEETS_FROM_REVIT = 615;
        public const int PLUGIN_KSR_INTEGRATION_WITH_NANOCAD = 616;
        public const int PLUGIN_AMBIM_REVIT_EXTENSION = 617;
        public const int PLUGIN_ACR_QR_CODE_DOC_CHECK_EXTENSION = 618;
        public const int PLUGIN_KVERTA_SEND_NOTIFICATION_TO_MESSENGERS = 619;
        public const int PLUGIN_KVERTA_TASQ = 620;
        /// <summary>
        /// MDR carries no PLUGIN_ prefix, yet its number falls inside the plugin sequence, between
        /// 620 and 622.
        /// </summary>
        public const int MDR = 621;
        public const int PLUGIN_KVERTA_PZ_XML = 622;
        public const int PLUGIN_LMP_TIMESHEET_MANAGEMENT = 623;
        public const int PLUGIN_KVERTA_TASK_VIEW = 624;
        public const int PLUGIN_LMP_STROYCONTROL = 625;
        public const int PLUGIN_MDR_WEB_PLUS_DESKTOP = 626;
    }
}
