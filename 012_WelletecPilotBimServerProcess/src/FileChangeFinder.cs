using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.BimServer.Process.Data;

namespace Welletec.Pilot.BimServer.Process
{
    /// <summary>
    /// Выполняет проверку изменений в объекте-файле BIM-IFC и извлечении данных об изменениях в данном файле.
    /// </summary>
    internal class FileChangeFinder
    {
        private readonly IDataSource _dataSource;

        public FileChangeFinder(IDataSource dataSource)
        {
            _dataSource = dataSource;
        }

        /// <summary>
        /// Возвращает перечисление информации об изменившихся файлах относящихся к типу "System.File" и формата BIM-IFC.
        /// </summary>
        /// <param name="data">Данные об изменениях.</param>
        /// <returns>Перечисление информации об изменившихся файлах.</returns>
        public IEnumerable<DChange> Find(DChangesetData data)
        {
            // Looks up the type on every call; if no type is named "File", this throws.
            INType systemFileType = _dataSource.GetType("File");

            // Changes whose new object has another type are skipped; the result is lazy and is
            // evaluated when it is enumerated.
            return data.Changes.Where(c => c.New.TypeId == systemFileType.Id);
        }
    }
}
