/*
 * Exposes one ICommand for opening an annotation's object card, for WPF binding.
 */
using System.Windows.Input;

namespace Welletec.Pilot.XpsRender.Annotations.Interfaces
{
    public interface IAnnotationsCommandsSource
    {
        ICommand OpenAnnotationObjectCardCommand { get; }
    }
}
