/*
 * View model for a dialog that creates or edits a personal task filter, made of a name plus a
 * search expression. The short constructor sets up an empty expression. The longer one chains to
 * it, then loads the old name and filter text and switches to Modify mode. Setting Name or the
 * expression makes SubmitCommand re-evaluate CanSubmit, as the view does when ErrorsList changes.
 * Submit converts the expression to its invariant string and hands it to the filter controller.
 */
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Client.TasksNext.Search;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.TasksSearchExpression;
using Welletec.Pilot.VisualElements.Tools;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.Client.TasksNext.Dialogs.TaskDialogs
{
    public class TaskFilterDialogViewModel : PropertyChangedBase
    {
        public IList<string> ErrorsList { get; set; } = new List<string>();

        private readonly ITaskFilterController _taskFilterController;

        private string _name;
        /// <summary>
        /// The name before editing, passed to UpdateFilter in Modify mode together with the new
        /// name.
        /// </summary>
        private readonly string _oldName = string.Empty;

        /// <summary>
        /// Not assigned by the short constructor, so it keeps the enum's default value there; only
        /// the long constructor sets Modify.
        /// </summary>
        private readonly TaskFilterDialogMode _dialogMode;

        private ISearchExpression _currentSearchExpression;

        public ISearchExpressionFactory SearchExpressionFactory { get; } = new NextTasksSearchExpressionFactory();

        public TaskFilterDialogViewModel(IContextWrapper context, IDialogService dialogService, ITaskFilterController controller)
        {
            SearchExpressionContext = new NextTaskSearchExpressionContext(context, dialogService);
            _taskFilterController = controller;
            SubmitCommand = new DelegateCommand(Submit, CanSubmit);
            CurrentSearchExpression = SearchExpressionContext.ToLocalizedExpression(string.Empty, SearchExpressionFactory);
        }

        public TaskFilterDialogViewModel(string oldName, string filter, IContextWrapper context, IDialogService dialogService, ITaskFilterController controller)
            :this(context, dialogService, controller)
        {
            _oldName = oldName;
            // Replaces the empty expression set by the chained constructor with the parsed
            // existing filter.
            CurrentSearchExpression = SearchExpressionContext.ToLocalizedExpression(filter, SearchExpressionFactory);
            _dialogMode = TaskFilterDialogMode.Modify;
            // Raised by hand because DialogMode is read-only and has no setter that would notify.
            NotifyOfPropertyChange(nameof(DialogMode));
        }

        public TaskFilterDialogMode DialogMode => _dialogMode;

        public string DialogTitle { get; set; }

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                NotifyOfPropertyChange(nameof(Name));
                SubmitCommand.RaiseCanExecuteChanged();
            }
        }

        public ISearchExpression CurrentSearchExpression
        {
            get { return _currentSearchExpression; }
            set
            {
                _currentSearchExpression = value;
                NotifyOfPropertyChange(nameof(CurrentSearchExpression));
                SubmitCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Builds a new list from the controller's personal filter names on every read.
        /// </summary>
        public IList<string> ExistingNames =>
            _taskFilterController
                .TaskFiltersListSettings
                .PersonalFiltersNames
                .ToList();

        public NextTaskSearchExpressionContext SearchExpressionContext { get; }

        /// <summary>
        /// Проверяет можно ли подтвердить диалог
        /// </summary>
        public bool CanSubmit()
        {
            // Example: a Name of "  " fails, while a Name of "Mine" with a complete, valid,
            // non-empty expression and no binding errors passes.
            return !string.IsNullOrWhiteSpace(Name)
                   && Name.Length > 0
                   && CurrentSearchExpression != null
                   && !CurrentSearchExpression.IsEmpty
                   && !CurrentSearchExpression.IsIncomplete
                   && CurrentSearchExpression.IsValid
                   && ErrorsList.Count == 0;
        }

        public DelegateCommand SubmitCommand { get; }

        public void Submit()
        {
            if (CurrentSearchExpression == null)
                return;

            // The expression is stored in invariant form with trailing whitespace removed.
            var filter = SearchExpressionContext.ToInvariantExpressionString(CurrentSearchExpression).TrimEnd();
            switch (DialogMode)
            {
                case TaskFilterDialogMode.Create:
                    _taskFilterController.CreatePersonalFilter(Name, filter, true);
                    break;
                case TaskFilterDialogMode.Modify:
                    _taskFilterController.UpdateFilter(_oldName, Name, filter);
                    break;
            }

            // Closes the dialog with a true result after saving.
            CloseView(true);
        }

        /// <summary>
        /// Returns this so the call can be chained after construction.
        /// </summary>
        public TaskFilterDialogViewModel WithTitle(string title)
        {
            DialogTitle = title;
            return this;
        }

        public TaskFilterDialogViewModel WithFilterName(string name)
        {
            // Writes the field directly, so unlike the Name setter it does not make SubmitCommand
            // recheck.
            _name = name;
            NotifyOfPropertyChange(nameof(Name));
            return this;
        }
    }
}
