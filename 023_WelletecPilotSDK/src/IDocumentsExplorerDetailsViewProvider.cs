/*
 * Builds a WPF details view from an ObjectsViewContext and exposes a list of ITypes.
 */
using System.Collections.Generic;
using System.Windows;

namespace Welletec.Pilot.SDK
{
    public interface IDocumentsExplorerDetailsViewProvider
    {
        FrameworkElement GetDetailsView(ObjectsViewContext context);
        List<IType> Types { get; }
    }
}
