/*
 * Processes a batch of DataObjectChange items with an IObjectModifier and returns a bool.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.SDK
{
    public interface IObjectChangeProcessor
    {
        bool ProcessChanges(IEnumerable<DataObjectChange> changes, IObjectModifier modifier);
    }
}
