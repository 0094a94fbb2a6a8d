using System.Collections.Generic;
using Welletec.Pilot.Client.TasksNext.Main.ViewModel;
using Welletec.Pilot.SDK;
using Welletec.Pilot.Theme.Controls.AutoComplete;

namespace Welletec.Pilot.Client.TasksNext.Utils
{
    /// <summary>
    /// Supplies the organisational units suggested when choosing a task executor.
    /// </summary>
    public interface IOrgUnitAutocompleteProvider
    {
        List<ExecutorAutocompleteItem> GetItems();
    }
}
