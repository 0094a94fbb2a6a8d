/*
 * Keeps the plan list for the current album and drives the plan view and the panorama selection.
 * UpdatePlans replaces the list, clears any selected panorama, and pushes the stored north
 * deviation to the plan view. It then shows the first plan, or clears the view when there are
 * none. Later picks made through the bound SelectPlanCommand go through SelectPlan.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Welletec.Pilot.SDK;
using Welletec.Pilot.VisualElements.Tools;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.Camera360
{
    internal class AlbumPlanSelectorViewModel : PropertyChangedBase
   {
        private readonly IPlanViewUpdater _planViewUpdater;
        private readonly IPanoramaImageSelector _panoramaImageSelector;
        private readonly DelegateCommand<IDataObject> _selectPlanCommand;

        public AlbumPlanSelectorViewModel(IPlanViewUpdater planViewUpdater, IPanoramaImageSelector panoramaImageSelector)
        {
            _planViewUpdater = planViewUpdater;
            _panoramaImageSelector = panoramaImageSelector;
            Plans = new ObservableCollection<IDataObject>();
            _selectPlanCommand = new DelegateCommand<IDataObject>(SelectPlan);
        }
        public ObservableCollection<IDataObject> Plans { get; }

        public ICommand SelectPlanCommand
        {
            get
            {
                return _selectPlanCommand;
            }
        }

        /// <summary>
        /// This value is only read inside UpdatePlans, so a new value reaches the plan view on the
        /// next UpdatePlans call.
        /// </summary>
        public double DeviationPlanNorthFromOriginNorth { get; set; }

        public void UpdatePlans(IEnumerable<IDataObject> plans)
        {
            Plans.Clear();
            _panoramaImageSelector.OnPanoramaSelected(null);
            // The deviation is set before any plan is shown, so the first UpdateView call below
            // already draws with it.
            _planViewUpdater.UpdatePlanDeviationFromNorth(DeviationPlanNorthFromOriginNorth);
            foreach (var plan in plans)
            {
                Plans.Add(plan);
            }

            // With an empty input the list stays empty and the view is cleared rather than left
            // showing the previous album's plan.
            if (Plans.Any())
            {
               SelectPlan(Plans.First());
            }
            else
            {
                _planViewUpdater.ClearView();
            }
        }

        /// <summary>
        /// The panorama selection is cleared on every pick, even when the same plan is picked
        /// again. A null parameter from the command is passed on to UpdateView unchanged.
        /// </summary>
        private void SelectPlan(IDataObject plan)
        {
            _panoramaImageSelector.OnPanoramaSelected(null);
            _planViewUpdater.UpdateView(plan);
        }
    }
}
