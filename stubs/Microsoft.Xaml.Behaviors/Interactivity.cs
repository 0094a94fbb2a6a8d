// Stand-in for System.Windows.Interactivity, the older name of Microsoft.Xaml.Behaviors: the same
// behavior base, under its old namespace.
using System.Windows;

namespace System.Windows.Interactivity
{
    public abstract class Behavior<T> : Microsoft.Xaml.Behaviors.Behavior<T> where T : DependencyObject
    {
    }
}
