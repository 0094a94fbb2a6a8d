/*
 * Returns tasks to the in-progress state and, when a comment is given, posts that comment to the
 * task's related chat. UpdateTask asks the user once through a dialog, then reuses the answer,
 * deadline and comment for later calls on the same instance, so one handler can return several
 * tasks after a single prompt. ReturnTask takes the reason directly and only adds changes to the
 * supplied builder without applying them. The chat lookup reports back through Notify, which
 * creates a chat if none is found and sends at most one message per handler instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Client.Tasks.Dialogs.BackToRevision;
using Welletec.Pilot.Client.Tools;
using Welletec.Pilot.Common;
using Welletec.Pilot.Controls;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.VisualElements.Dialogs;
using Welletec.Pilot.Controls.Dialogs.DialogService;

namespace Welletec.Pilot.Client.Tasks.Utils
{
    internal class TaskReturningHandler : IResultListener<INChatInfo>
    {
        private readonly IProjectionsRepository _repository;
        private readonly IDialogService _dialogService;
        private string _comment;
        private DateTime? _deadline;
        /// <summary>
        /// Null until the dialog has been shown; once false, every later UpdateTask call returns
        /// false without asking again.
        /// </summary>
        private bool? _result;
        private ITask _taskToReturn;
        /// <summary>
        /// Set after the first message, so later Notify callbacks send nothing, even for other
        /// tasks.
        /// </summary>
        private bool _messageSent;

        public TaskReturningHandler(IProjectionsRepository repository, IDialogService dialogService)
        {
            _repository = repository;
            _dialogService = dialogService;
        }

        public bool UpdateTask(ITask taskToReturn, ITaskModifier modifier)
        {
            if (_result == false)
                return false;

            _taskToReturn = taskToReturn;
            if (_result == null)
            {
                var viewModel = new BackToRevisionViewModel(taskToReturn.State == State.Revoked ? 
                                                                        LocalizationResources.RevokedTaskBackToRevisionTitle : 
                                                                        LocalizationResources.BackToRevisionTitle, 
                                                                        taskToReturn.DisplayTitle);
                // Any result other than true, including null from closing the dialog, is stored as
                // false.
                _result = _dialogService.ShowDialog(viewModel, DialogOptions.FixedSizeDialogOptions) == true;
                if (_result != true)
                    return false;
                
                // When no deadline is chosen, MaxValue is stored instead of null.
                _deadline = viewModel.Deadline != null ? viewModel.Deadline : DateTime.MaxValue;
                _comment = viewModel.Comment;
            }
            // A blank or whitespace comment skips the chat step, but the task is still reopened.
            if (!string.IsNullOrWhiteSpace(_comment))
            {
                _repository.LoadRelatedChats(taskToReturn.Id, ChatRelationType.Relation, this);
            }
            modifier.Edit(taskToReturn.Id)
                .SetState(State.InProgress)
                .SetDeadline(_deadline, false)
                .SetDateOfCompletion(null);
            // Applied here, unlike ReturnTask, which leaves applying to its caller.
            modifier.Apply();
            return true;
        }

        public void ReturnTask(ITask task, string reason, ITaskChangeBuilder builder)
        {
            _comment = reason;
            _taskToReturn = task;
            if (!string.IsNullOrWhiteSpace(_comment))
            {
                _repository.LoadRelatedChats(task.Id, ChatRelationType.Relation, this);
            }
            // This path leaves the deadline untouched.
            builder.SetState(State.InProgress).SetDateOfCompletion(null);
        }

        public void Notify(IEnumerable<INChatInfo> messages, LoadResultKind loadResultKind)
        {
            if (_messageSent)
            {
                return;
            }

            // Only the first chat reported is used.
            var chatInfo = messages.FirstOrDefault();

            if (chatInfo == null)
            {
                var chatCreator = new ObjectChatCreator(_repository);
                // The chat is created for the task set by the latest UpdateTask or ReturnTask
                // call.
                chatInfo = chatCreator.CreateChat(_taskToReturn);
            }

            _repository.NewMessageModifier().SendTextMessage(chatInfo.Chat.Id, _comment, null);
            _messageSent = true;
        }
    }
}
