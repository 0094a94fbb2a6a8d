/*
 * Routes five of the base adapter's operations through the injected dispatcher's Invoke: ending a
 * comparison, drawing difference adorners, going to a difference, showing the settings panel and
 * removing adorners. The base class does the actual work in each case, so these overrides only
 * change the context in which that work runs.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.DocumentComparer;
using Welletec.Pilot.DocumentComparer.UI;
using Welletec.Pilot.XpsRender.Compare;
using Welletec.Pilot.XpsRender.Viewer;

namespace Welletec.Pilot.Client.Compare
{
    class ComparableRenderAdapter : ComparableRenderAdapterBase
    {
        /// <summary>
        /// Only the overridden calls go through this dispatcher; non-virtual base members such as
        /// StartComparison or the zoom methods run on the caller's thread.
        /// </summary>
        private readonly IContextThreadDispatcher _dispatcher;

        public ComparableRenderAdapter(
            IXpsRenderViewModel xpsRenderViewModel, 
            IDifferenceDrawer differenceDifferenceDrawer, 
            ICompareCrossDrawer compareCrossDrawer,
            IContextThreadDispatcher dispatcher) : base(xpsRenderViewModel, differenceDifferenceDrawer, compareCrossDrawer)
        {
            _dispatcher = dispatcher;
        }

        public override void EndComparison()
        {
            _dispatcher.Invoke(() => base.EndComparison());
        }

        public override void Draw(IDiffAdornerFactory factory)
        {
            _dispatcher.Invoke(() => base.Draw(factory));
        }

        public override void GoToDifference(DiffCooridnate diffRect)
        {
            _dispatcher.Invoke(() => base.GoToDifference(diffRect));
        }

        public override void ShowCompareSettingsPanel(ICompareSettings settings, ComparedDocs compareResult)
        {
            _dispatcher.Invoke(() => base.ShowCompareSettingsPanel(settings, compareResult));
        }

        public override void RemoveDiffAdorner()
        {
            _dispatcher.Invoke(() => base.RemoveDiffAdorner());
        }
    }
}
