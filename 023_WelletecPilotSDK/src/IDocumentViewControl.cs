/*
 * WPF view for a document, with calls to initialize it and refresh interactions, and a getter for
 * the shown file.
 */
using System.Windows;

namespace Welletec.Pilot.SDK
{
    public interface IDocumentViewControl
    {
        FrameworkElement View { get; }
        void Initialize();
        void UpdateInteractions();
        IFile GetDisplayedFile();
    }
}
