/*
 * Runs each comparison view operation of ComparableRenderAdapterBase through an
 * IContextThreadDispatcher. Ending a comparison, drawing differences, going to a difference,
 * showing the compare settings panel and removing the difference adorner each wrap their base
 * behavior in a lambda and pass it to the dispatcher's Invoke.
 */
using Welletec.Pilot.XpsRender.Viewer;
using Welletec.Pilot.Common;
using Welletec.Pilot.XpsRender.Compare;
using Welletec.Pilot.DocumentComparer.UI;

namespace Welletec.Pilot.DocumentComparer.Compare
{
    public class ComparableRenderAdapter : ComparableRenderAdapterBase
    {
        /// <summary>
        /// Set once in the constructor. Every override below reaches its base logic only through
        /// this dispatcher and never calls it directly.
        /// </summary>
        private readonly IContextThreadDispatcher _dispatcher;

        public ComparableRenderAdapter(IXpsRenderViewModel xpsRenderViewModel, IDifferenceDrawer differenceDifferenceDrawer, ICompareCrossDrawer compareCrossDrawer,
            IContextThreadDispatcher dispatcher)
            : base(xpsRenderViewModel, differenceDifferenceDrawer, compareCrossDrawer)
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
