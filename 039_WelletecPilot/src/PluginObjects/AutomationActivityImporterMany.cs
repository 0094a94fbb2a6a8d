using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Welletec.Pilot.SDK.Automation;
using IAutomationActivity = Welletec.Pilot.SDK.Automation.IAutomationActivity;


namespace Welletec.Pilot.PluginObjects
{
    /// <summary>
    /// MEF-импортер коллекции объектов для запуска вычислений по триггерам
    /// </summary>
    [ImportPartDefinitionType]
    internal class AutomationActivityImporterMany : IPartDefinitionImporterMany<IAutomationActivity>
    {
        /// <summary>
        /// Импортированные объекты
        /// </summary>
        [ImportMany(typeof (IAutomationActivity))]
        private IEnumerable<IAutomationActivity> _activities = Enumerable.Empty<IAutomationActivity>();

        #region Implementation of IPartDefinitionImporterMany<IAutomationActivity>

        /// <summary>
        /// Получить MEF - объект
        /// </summary>
        /// <returns>Объект</returns>
        public IEnumerable<IAutomationActivity> GetImport()
        {
            // Never null after composition, because the field starts as an empty sequence and is
            // made into a list after import.
            return _activities;
        }

        #endregion

        /// <summary>
        /// Действие, выполняемое после загрузки плагинов
        /// </summary>
        public void OnImportsSatisfied()
        {
            // Turns the imports into a list once, after MEF has set them, so every enumeration
            // sees the same activity instances. The null-conditional operator leaves a null field
            // null.
            _activities = _activities?.ToList();
        }
    }
}
