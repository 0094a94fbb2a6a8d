/*
 * Runs the copy-to stage of the workflow edit dialog, where each executor is an auditor position.
 * Items come from CreateExecutorItem for one chosen participant, or from LoadExecutors, which
 * loads task objects and adds one item per organisation unit in each task's CopyTo list. Every
 * item shares this view model's repository and takes the view model as its executors manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Commands;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.StageViewModels;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Stages.ExecutorItems;
using Welletec.Pilot.Client.Tasks.TaskTemplates;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Core;
using Welletec.Pilot.LocalStorage;

namespace Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.CopyTo
{
    internal class CopyToViewModel : StageViewModel
    {
        public CopyToViewModel(IDialogService dialogService, IContextWrapper context, IConnectionListener connectionListner, IStageManager stageManager)
            : base(dialogService, context, connectionListner, 0, stageManager, Guid.Empty, "auditor")
        {
            ShowExecutorsListCommand = new ShowAuditorListCommand(this, dialogService, context);
        }

        public override string Caption { get { return LocalizationResources.CopyTo; } }

        /// <summary>
        /// Returns only the copy-to items from the shared list and drops entries of any other type.
        /// </summary>
        public IEnumerable<CopyToExecutorItem> ExecutorItems { get { return _executorItems.OfType<CopyToExecutorItem>(); } }

        protected override ExecutorItemBase CreateExecutorItem(Participant participant)
        {
            var executor = new CopyToExecutorItem(_repository, this, participant.PositionId);
            return executor;
        }

        public override void LoadExecutors(IEnumerable<Guid> executorTaskIds)
        {
            // The loader receives a dispatcher that wraps the current application's dispatcher.
            var dispatcher = new ContextDispatcher(Application.Current.Dispatcher);
            var objectsLoader = new ObjectsLoader(_repository, _connectionListner, dispatcher);
            objectsLoader.Load(executorTaskIds, loaded =>
            {
                foreach (var o in loaded)
                {
                    // Loaded objects that are not tasks are skipped.
                    if (o.IsTask())
                    {
                        var task = o.ToTask();
                        foreach (NOrganisationUnit organisationUnit in task.CopyTo)
                        {
                            var item = new CopyToExecutorItem(_repository, this, organisationUnit.Id);
                            // Inserts before the current last entry so that entry stays last. For
                            // example, with three entries the new item goes to index 2. The list
                            // is expected to hold at least one entry.
                            var addItemIndex = _executorItems.Count - 1;
                            _executorItems.Insert(addItemIndex, item);
                            // Called once for each inserted item.
                            Invalidate();
                        }
                    }
                }
            }, null);
        }
    }
}
