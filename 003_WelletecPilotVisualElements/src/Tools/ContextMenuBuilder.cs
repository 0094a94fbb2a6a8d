using System.Windows.Controls;

namespace Welletec.Pilot.VisualElements.Tools
{
}
