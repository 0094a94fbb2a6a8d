/*
 * Shows a task's auditors as one extra stage of the workflow editor. It reuses the stage view
 * model for the executor list, and supplies auditor items, captions and the auditor selector.
 * LoadExecutors fetches task objects asynchronously and merges each task's auditor positions into
 * the shared item list. CreateExecutorSelectorViewModel hands the current auditors to the selector
 * dialog.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Welletec.Pilot.Client.Controls.TagsManager;
using Welletec.Pilot.Client.Dialogs.PositionsSelector.TaskAuditors;
using Welletec.Pilot.Client.Dialogs.PositionsSelector.TaskExecutors;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Stages.ExecutorItems;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.StageViewModels;
using Welletec.Pilot.Controls;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.SDK;
using Welletec.Pilot.Theme;

namespace Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Auditors
{
    [System.Obsolete]
    class AuditorsViewModel : Client.Tasks.Dialogs.WorkflowEditView.StageViewModels.StageViewModel
    {
        /// <summary>
        /// Passes order 0 and an empty stage id, which keeps this stage apart from the numbered
        /// workflow stages that start at 1.
        /// </summary>
        public AuditorsViewModel(
            IDialogService dialogService,
            IContextWrapper context,
            IStageManager stageManager)
            : base(dialogService, context, 0, stageManager, Guid.Empty, true)
        {
            DisplayNamesOfAuditors = new ObservableCollection<string>();
        }

        public override string Caption => LocalizationResources.Auditors;
        public override string ShowExecutorListCommandHint => LocalizationResources.AuditorListHint;
        public override string ExecutorsDialogCaption => LocalizationResources.TaskAuditorsDialogCaption;


        /// <summary>
        /// Filters the shared item list down to auditor items, so items of other types are left
        /// out.
        /// </summary>
        public IEnumerable<AuditorExecutorItem> ExecutorItems => _executorItems.OfType<AuditorExecutorItem>();

        public ObservableCollection<string> DisplayNamesOfAuditors { get; set; }

        public override void LoadExecutors(IEnumerable<Guid> executorTaskIds)
        {
            var loader = new ObjectsLoader(_repository, _connectionListener, _dialogService.UiThreadDispatcher);
            // The callback runs once the objects are loaded, so items can appear after this method
            // returns; loaded objects that are not tasks are ignored.
            loader.Load(executorTaskIds,
                loaded =>
                {
                    foreach (var t in loaded)
                    {
                        if (t.IsTask())
                        {
                            foreach (var position in t.ToTask().Auditors)
                            {
                                var executorItem = new AuditorExecutorItem(_repository, this, position.Id);
                                // A new item goes just before the current last one: with 3 items
                                // the index is 2, and with no items it is 0.
                                int index = 0;
                                if (_executorItems.Count > 0)
                                    index = _executorItems.Count - 1;

                                // A position already in the list is skipped, so an auditor shared
                                // by several tasks is added once; Invalidate still runs for every
                                // position.
                                if (_executorItems.FirstOrDefault(e => e.ExecutorPositionId.Equals(position.Id)) == null)
                                {
                                    _executorItems.Insert(index, executorItem);
                                    _loadedExecutorItems.Add(executorItem);
                                }

                                Invalidate();
                            }
                        }
                    }
                });
        }

        protected override ExecutorItem CreateExecutorItem(int positionId)
        {
            return new AuditorExecutorItem(_repository, this, positionId);
        }

        protected override TaskExecutorsSelectorViewModel CreateExecutorSelectorViewModel()
        {
            // Copies the current auditor position ids into selector entries, so the dialog
            // receives the auditors chosen so far.
            IEnumerable<AuditorExecutorItemInfo> auditorItems = ExecutorItems.Select(x => new AuditorExecutorItemInfo(x.ExecutorPositionId));
            return new TaskAuditorsSelectorViewModel(_context, auditorItems);
        }
    }
}
