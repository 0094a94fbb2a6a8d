using System.Windows;

namespace Welletec.Pilot.VisualElements.Tools.DragAndDrop
{
}
