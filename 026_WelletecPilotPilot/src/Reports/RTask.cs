/*
 * Wraps a task record for use in reports. Scalar fields are passed straight through. Related
 * records (parent, children, initiator attachments, initiator, executor, auditors) are resolved
 * through the report context on first access and then cached in fields for the wrapper's lifetime.
 * Attributes are copied once into a dictionary of plain values. The type is marked obsolete in
 * favour of RObject.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Pilot.Reports
{
    [Obsolete("Use the RObject class instead")]
    public class RTask : IWithId
    {
        private readonly ITask _task;
        private readonly IReportContext _context;

        /// <summary>
        /// Lazy caches in which null means "not loaded yet". If the context returns null for a
        /// lookup, that lookup is repeated on every access.
        /// </summary>
        private ROrganisationUnit _initiator;
        private ROrganisationUnit _executor;
        private IList<ROrganisationUnit> _auditors;
        private RObject _parent;
        private IList<RObject> _children;
        private IList<RObject> _initiatorAttachments;
        private IDictionary<string, object> _attributes; 

        /// <summary>
        /// Both arguments are required; a null argument throws ArgumentNullException naming it.
        /// </summary>
        public RTask(ITask task, IReportContext context)
        {
            if (task == null)
            {
                throw new ArgumentNullException("task");
            }
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            _task = task;
            _context = context;
        }

        public Guid Id
        {
            get { return _task.Id; }
        }

        /// <summary>
        /// Hidden from debugger views, so inspecting an instance does not trigger the context
        /// lookup.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public RObject Parent
        {
            // Resolved by ParentId on first access and reused afterwards.
            get { return _parent ?? (_parent = _context.GetObject(_task.ParentId)); }
        }

        public string Title
        {
            get { return _task.Title; }
        }

        public string Description
        {
            get { return _task.Description; }
        }

        public string DisplayTitle
        {
            get { return _task.DisplayTitle; }
        }

        public ROrganisationUnit Initiator
        {
            get
            {
                // Returns null without calling the context when no position is set. Otherwise it
                // resolves the organisation unit by the position's Id.
                if (_task.InitiatorPosition == null)
                {
                    return null;
                }
                return _initiator ?? (_initiator = _context.GetOrganisationUnit(_task.InitiatorPosition.Id));
            }
        }

        
        public ROrganisationUnit Executor
        {
            get
            {
                if (_task.ExecutorPosition == null)
                {
                    return null;
                }
                return _executor ?? (_executor = _context.GetOrganisationUnit(_task.ExecutorPosition.Id));
            }
        }

        public IList<ROrganisationUnit> Auditors
        {
            get
            {
                // Resolves each auditor's Id in order and builds the list once. Later changes to
                // the task's auditors do not show up here.
                return _auditors ?? (_auditors = _task.Auditors.Select(x => _context.GetOrganisationUnit(x.Id)).ToList());
            }
        }

        public DateTime Created
        {
            get
            {
                return _task.Created;
            }
        }

        public IDictionary<string, object> Attributes
        {
            // Copies each attribute into a plain dictionary, keeping the inner Value of each entry
            // rather than the wrapper.
            get { return _attributes ?? (_attributes = _task.Attributes.ToDictionary(x => x.Key, x => x.Value.Value)); }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public IList<RObject> Children
        {
            get
            {
                return _children ??
                                    (_children =
                                     _context.GetObjects(_task.Children).ToList());
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public IList<RObject> InitiatorAttachments
        {
            get
            {
                return _initiatorAttachments ??
                       (_initiatorAttachments = _context.GetObjects(_task.InitiatorAttachments).ToList());
            }
        }

        public DateTime DeadlineDate
        {
            get { return _task.DeadlineDate; }
        }

        public bool IsDeadlineExpired
        {
            get
            {
                // A completed task is late if it was completed after the deadline. An open task is
                // late if the current local time is past the deadline. For example, with a 10:00
                // deadline, completion at 09:30 gives false even if it is now 11:00, while an open
                // task checked at 10:05 gives true. An exact match gives false because the
                // comparison is strict.
                DateTime? d = DateOfCompletion;
                return d != null
                    ? d > _task.DeadlineDate
                    : DateTime.UtcNow.ToLocalTime() > _task.DeadlineDate;
            }
        }

        public DateTime DateOfAssignment
        {
            get
            {
                return _task.DateOfAssignment;
            }
        }
        public DateTime? DateOfCompletion
        {
            get { return _task.DateOfCompletion; }
        }
        public DateTime? DateOfRevocation
        {
            get { return _task.DateOfRevocation; }
        }

        public State State
        {
            get { return _task.State; }
        }

        public IEnumerable<string> Tags
        {
            get { return _task.Tags; }
        }

        /// <summary>
        /// Shows the display title, for example when an instance is bound as text.
        /// </summary>
        public override string ToString()
        {
            return DisplayTitle;
        }
    }
}
