/*
 * Represents a workflow stage executor given by a role rather than a person, and keeps a committed
 * role apart from a pending selected role. Changing the selection invalidates the item and reports
 * it to the executors manager. Apply copies the selection into the committed role before the base
 * apply runs. When the item is built from a task object, the role is read from that task, and each
 * notification reads it again.
 */
using System;
using System.Collections.Generic;
using System.Windows;

using Welletec.Pilot.Client.Common;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Stages.ExecutorItems
{
    internal class ExecutorRoleItem : ExecutorItem
    {
        /// <summary>
        /// _role holds the committed value and _selectedRole the pending edit; setting Role resets
        /// both.
        /// </summary>
        private string _role;
        private string _selectedRole;

        public ExecutorRoleItem(IProjectionsRepository repository, IExecutorsManager executorsManager, int executorPositionId, string role = null) : base(repository, executorsManager, executorPositionId)
        {
            _role = role;
            _selectedRole = role;
        }

        public ExecutorRoleItem(IProjectionsRepository repository, IExecutorsManager executorsManager, int executorPositionId, DateTime? deadline, string role) : this(repository, executorsManager, executorPositionId, role)
        {
            Deadline = deadline;
        }

        public ExecutorRoleItem(IProjectionsRepository repository, IExecutorsManager executorsManager, IObject sourceTaskObject) : base(repository, executorsManager, sourceTaskObject)
        {
            UpdateTask();
        }

        protected ExecutorRoleItem(IProjectionsRepository repository, IExecutorsManager executorsManager) : base(repository, executorsManager)
        {
        }

        public string Role
        {
            get { return _role; }
            set
            {
                _role = value;
                // Because the selection is overwritten here, a call to UpdateTask discards any
                // unapplied selection.
                _selectedRole = value;
                NotifyOfPropertyChange("Role");
            }
        }

        public string SelectedRole
        {
            get { return _selectedRole; }
            set
            {
                _selectedRole = value;
                // The manager is told last, after the item has been invalidated and the property
                // change has been raised.
                Invalidate();
                NotifyOfPropertyChange("SelectedRole");
                _executorsManager.OnExecutorChanged(this);
            }
        }

        public override bool IsAgreementTask => true;

        public void UpdateTask()
        {
            // For a source object that is not a task, the role stays as it is and the base update
            // is skipped.
            if (!_sourceTaskObject.IsTask())
                return;

            Role = _sourceTaskObject.ToTask().ExecutorRole;
            base.UpdateTask();
        }

        protected override void Apply()
        {
            Role = SelectedRole;
            base.Apply();
        }

        public override void Notify(IEnumerable<Guid> ids, NotificationType notificationType)
        {
            UpdateTask();
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            if (ReferenceEquals(this, obj))
                return true;

            // The exact types must match, so an instance of a subclass never equals an
            // ExecutorRoleItem.
            if (obj.GetType() != GetType())
                return false;

            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            // The hash depends only on the position id, so items that differ only by role hash
            // alike.
            return ExecutorPositionId.GetHashCode();
        }
    }
}
