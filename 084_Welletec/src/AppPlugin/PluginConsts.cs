/*
 * Holds the plugin's constants: a numeric version, two space identifiers, and group captions
 * sorted under document and process headings.
 */
namespace Welletec.AppPlugin
{
    internal class PluginConsts
    {
        public const int PLUGIN_VERSION = 20120214;

        public const string cSpaceDocuments = @"SpaceDocuments";
        public const string cSpaceTasks = @"SpaceTasks";

// Документы
        public const string cGroupObject = @"Задачи для документов и папок";
        public const string cGroupDetail = @"Подробно";

// Процессы
        public const string cGroupProject = @"Задачи для проекта";
        public const string cGroupTask = @"Работа с заданием";

    }
}
