/*
 * Title-change provider that ignores the icon, title and version it receives and changes nothing.
 */
using System.Windows.Media;
using Welletec.Pilot.VisualElements.Controls.Windows;

namespace Welletec.Pilot.Client.Controls.Tools
{
    internal class NullableTitleChangeProvider : ITitleChangeProvider
    {
        public void ChangeTitle(ImageSource icon, string title, string version)
        { }
    }
}
