using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.Xps.MultiSelect.FileSaver
{
    /// <summary>
    /// Результат сохранения файла на диск
    /// </summary>
    public abstract class SaveFileResultBase
    {
        /// <summary>
        /// Путь к созданному файлу
        /// </summary>
        public string SavedFileName { get; set; }

        /// <summary>
        /// Only derived result types can be created, and SavedFileName is set by whoever fills in
        /// the result.
        /// </summary>
        protected SaveFileResultBase()
        {
        }
    }
}
