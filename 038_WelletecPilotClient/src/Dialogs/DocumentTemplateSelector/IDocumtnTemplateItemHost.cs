/*
 * Host that exposes the command for selecting a document template.
 */
using System.Windows.Input;

namespace Welletec.Pilot.Client.Dialogs.DocumentTemplateSelector
{
    public interface IDocumtnTemplateItemHost
    {
        ICommand SelectTemplateCommad { get; }
    }
}
