/*
 * Declares a one-method contract that returns a list of executor autocomplete items.
 */
using System.Collections.Generic;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.Client.TasksNext.Utils
{
    public interface IOrgUnitAutocompleteProvider
    {
        List<ExecutorAutocompleteItem> GetItems();
    }
}
