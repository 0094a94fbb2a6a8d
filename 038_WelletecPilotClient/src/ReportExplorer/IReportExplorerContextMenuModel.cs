using System.Windows.Input;
using Welletec.Pilot.Client.Controls.ObjContextMenu;
using Welletec.Pilot.Client.TasksNext.Templates;
using Welletec.Pilot.VisualElements.Controls;
using ITaskTemplateViewModel = Welletec.Pilot.Client.Tasks.TaskTemplates.ITaskTemplateViewModel;

namespace Welletec.Pilot.Client.ReportExplorer
{
	/// <summary>
	/// <class name="LOSB-5577">
	/// Контекстное меню для вкладки Mage::Проводник::Отчеты
	/// </class>
	interface IReportExplorerContextMenuModel : IContextMenuModel, ITaskTemplateViewModel
	{
		/// <summary>
        /// Команда открытия файла отчета : Контекстное Меню -> Mage:Общие -> Открыть файл отчёта
		/// </summary>
		ICommand OpenReportFileCommand { get; }

		/// <summary>
		/// Дефолтная реализация INodeViewModel.InvokeCommand срабатывает для SelectedNode, но нам нужно работать с TaskNode для которой не вызывается SelectionChanged
		/// </summary>
		INodeViewModel SelectedItem { get; }
	}
}
