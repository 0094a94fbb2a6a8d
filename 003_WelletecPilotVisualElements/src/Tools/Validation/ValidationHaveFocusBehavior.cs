using System.Windows;
using Microsoft.Xaml.Behaviors;

namespace Welletec.Pilot.VisualElements.Tools.Validation
{
}
