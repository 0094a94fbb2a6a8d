/*
 * Title change provider whose ChangeTitle ignores its icon, title and version and does nothing.
 */
using System.Windows.Media;
using Welletec.Pilot.VisualElements.Controls.Windows;

namespace Welletec.Pilot.Client.Tasks.TasksExplorer
{
    internal class NullableTitleChangeProvider : ITitleChangeProvider
    {
        public void ChangeTitle(ImageSource icon, string title, string version)
        {}
    }
}
