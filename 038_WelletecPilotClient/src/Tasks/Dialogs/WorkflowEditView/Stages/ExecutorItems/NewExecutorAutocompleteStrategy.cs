/*
 * Supplies autocomplete suggestions for adding an executor to a stage and adds the accepted one.
 * Candidates come from an ExecutorAutocompleteProvider over the repository. Units already in the
 * stage are dropped, and so is the current person unless the constructor allowed it. The rest are
 * kept only when their display text contains the typed text, ranked by where the match starts.
 * Accepting a suggestion clears the typed text and hands the unit id to the IExecutorsManager.
 */
namespace Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Stages.ExecutorItems
{
    using System;
    using System.Linq;

    using Welletec.Pilot.ClientCore;
    using Welletec.Pilot.ProjectionsRepository;
    using Welletec.Pilot.Theme.Controls.SearchBox.PresetItems;
    using Welletec.Pilot.Theme.Controls.SearchBox.SearchEditStrategy;
    using Welletec.Pilot.Client.Tasks.Utils;

    public class NewExecutorAutocompleteStrategy : IAutocompleteStrategy
    {
        private readonly IProjectionsRepository _repository;
        private readonly IExecutorsManager _stageViewModel;
        private readonly bool _allowShowingCurrentPerson;
        private readonly ExecutorAutocompleteProvider _executorAutocompleteProvider;

        public NewExecutorAutocompleteStrategy(IProjectionsRepository repository, IExecutorsManager stageViewModel, bool allowShowingCurrentPerson)
        {
            if (repository == null)
            {
                throw new ArgumentNullException(nameof(repository));
            }

            if (stageViewModel == null)
            {
                throw new ArgumentNullException(nameof(stageViewModel));
            }

            _repository = repository;
            _stageViewModel = stageViewModel;
            _allowShowingCurrentPerson = allowShowingCurrentPerson;
            _executorAutocompleteProvider = new ExecutorAutocompleteProvider(repository);
        }

        /// <summary>
        /// The match position is found with case-insensitive IndexOf and a stable sort. Typing
        /// "lead" ranks "Lead Engineer" (0) before "Design Lead" (7); empty display values get −1
        /// and are dropped. An empty search text matches at 0 everywhere, keeping provider order.
        /// </summary>
        public AutocompleteItems GetAutocompleteItems(IAutocompleteStrategyHost host)
        {
            // The current person's Id is compared against each candidate unit's Person.
            var currentPositionId = _repository.CurrentPerson().Id;
            // Select is deferred, so ExecutorItems is enumerated again for every candidate checked
            // by Contains.
            var currentStageExecutors = _stageViewModel.ExecutorItems.Select(x => x.OrganisationUnit.Id);

            var allItems = _executorAutocompleteProvider.GetItems();
            var inversedItems = allItems.Where(x => !currentStageExecutors.Contains(x.OrgUnit.Id)
                                                    && (_allowShowingCurrentPerson || x.OrgUnit.Person != currentPositionId))
                                         .Select(x => new Tuple<IPresetItem, int>(x, !string.IsNullOrEmpty(x.DisplayValue) ? x.DisplayValue.IndexOf(host.Text, StringComparison.InvariantCultureIgnoreCase) : -1))
                                         .Where(x => x.Item2 != -1)
                                         .OrderBy(x => x.Item2)
                                         .ToList();

            var presetItems = inversedItems.Select(x => x.Item1).ToList();

            return new AutocompleteItems(presetItems, host.Text, 0);
        }

        /// <summary>
        /// Items of any other type are ignored. For an accepted executor, the text is cleared
        /// before the manager adds the unit.
        /// </summary>
        public void OnAutoCompleteItemAccepted(IPresetItem selectedItem, IAutocompleteStrategyHost host)
        {
            var executorAutocompleteItem = selectedItem as ExecutorAutocompleteItem;
            if (executorAutocompleteItem == null)
                return;

            host.Text = null;

            _stageViewModel.AddExecutorItem(executorAutocompleteItem.OrgUnit.Id);
        }
    }
}
