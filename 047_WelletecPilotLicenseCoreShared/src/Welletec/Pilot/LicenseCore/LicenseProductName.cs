/*
 * Turns a numeric product code into a display name, with the names kept as constants and Get
 * choosing among them in one switch. Codes 100 to 107 give the Pilot, Renga and 8D products, 600
 * and 608 the project manager, and 601 to 607 the plugins. Only code 86 returns a literal with no
 * matching constant.
 */
namespace Welletec.Pilot.LicenseCore
{
    public static class LicenseProductName
    {
        /// <summary>
        /// These are display names. The identifiers in LicenseProducts are separate strings, and
        /// only _8D and _8D_PROF have the same text in both classes.
        /// </summary>
        public const string RPM = "Elvedex Project Manager";
        public const string RPM_ENTERPRISE = "Elvedex Project Manager Enterprise";
        public const string PILOT_ENTERPRISE = "Pilot-ICE Enterprise";
        public const string PILOT_ICE = "Pilot-ICE";
        public const string PILOT_ECM = "Pilot-ECM";
        public const string PILOT_STORAGE = "3D-Storage";
        public const string RENGA_ARCHITECTURE = "Renga Architecture";
        public const string RENGA_CONSTRUCTION = "Renga Construction";
        public const string _8D = "8D";
        public const string _8D_PROF = "8D Prof";
        /// <summary>
        /// The plugin names are in Russian, and none of them has an identifier in LicenseProducts.
        /// </summary>
        public const string PLUGIN_KSR_ARCHIVE = "Архив";
        public const string PLUGIN_KSR_CREATE_RI = "Создание РИ";
        public const string PLUGIN_KSR_CREATE_STRUCTURE = "Создание структуры проекта";
        public const string PLUGIN_KSR_INTEGRATOR_MS_WORD = "Интеграция с MS Word";
        public const string PLUGIN_KSR_POST_FILE_ACAD = "Размещение файла AutoCAD";
        public const string PLUGIN_KSR_COPY_TO_STORAGE = "Копирование структуры проекта на Storage";
        public const string PLUGIN_KSR_ATTACH_FILE = "Печать файла";

        /// <summary>
        /// Returns the display name for a numeric code, for example 600 gives "Elvedex Project
        /// Manager" and 608 the Enterprise name. It never returns null: an unmapped code gives
        /// "Unknown product".
        /// </summary>
        public static string Get(int product)
        {
            // Each code maps to exactly one name, and the cases are not sorted. C# rejects a
            // repeated case label at compile time, so adding a code that is already used fails the
            // build.
            switch (product)
            {
                case 102:
                    return PILOT_STORAGE;
                case 101:
                    return PILOT_ECM;
                case 100:
                    return PILOT_ICE;
                case 103:
                    return PILOT_ENTERPRISE;
                case 104:
                    return RENGA_ARCHITECTURE;
                case 105:
                    return RENGA_CONSTRUCTION;
                case 600:
                    return RPM;
                case 608:
                    return RPM_ENTERPRISE;
                case 106:
                    return _8D;
                case 107:
                    return _8D_PROF;
                // Because this name is a literal, a caller cannot compare the result with a named
                // constant for code 86.
                case 86:
                    return "Test - License";
                case 601:
                    return PLUGIN_KSR_ARCHIVE;
                case 602:
                    return PLUGIN_KSR_CREATE_RI;
                case 603:
                    return PLUGIN_KSR_CREATE_STRUCTURE;
                case 604:
                    return PLUGIN_KSR_INTEGRATOR_MS_WORD;
                case 605:
                    return PLUGIN_KSR_POST_FILE_ACAD;
                case 606:
                    return PLUGIN_KSR_COPY_TO_STORAGE;
                case 607:
                    return PLUGIN_KSR_ATTACH_FILE;
                // Zero, negative codes and unused codes within the ranges, such as 108 or 609, all
                // end up here.
                default:
                    return "Unknown product";
            }
        }
    }
}
