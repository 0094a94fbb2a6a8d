/*
 * Supplies attribute values with the numerator flag defaulting to true, plus object attachments as
 * node view models and file attachments as strings.
 */
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.VisualElements.Controls;

namespace Welletec.Pilot.Client.TasksNext.Dialogs
{
    public interface IAttrsSource
    {
        IReadOnlyDictionary<string, DValue> GetAttrValues(bool handleNumeratorValues = true);
        IReadOnlyList<INodeViewModel> ObjectAttachments { get; }
        IReadOnlyList<string> FileAttachments { get; }
    }
}
