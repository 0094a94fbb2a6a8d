using System.Windows;
using System.Windows.Controls;
using Welletec.Pilot.VisualElements.Controls;

namespace Welletec.Pilot.VisualElements.Tools.Toolbars
{
}
