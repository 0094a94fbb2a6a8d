/*
 * Measurement manager contract: loaded with a document viewer, it draws measure elements per page
 * view, reports a z-index, sets whether its commands can run, and clears.
 */
using System.Windows.Controls.Primitives;
using Microsoft.Practices.Prism.Commands;
using Welletec.Pilot.XpsRender.Viewer;

namespace Welletec.Pilot.XpsRender.AreaCalculation
{
    public interface IAreaCalculationManager : IAreaCalculationCommands
    {
        void Load(IDocumentViewer documentViewer);
        int ZIndex { get; }
        void DrawMeasureElements(DocumentPageView pageView);
        void Clear();
        void SetCanExecute(bool canExecute);
    }
}
