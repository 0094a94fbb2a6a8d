/*
 * Wraps a task message for reports: id, text and creation time pass straight through, while author
 * and attachments are looked up through the report context on first read and cached.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Welletec.Pilot.ClientCore;

namespace Welletec.Pilot.Pilot.Reports
{
    public class RTaskMessage : IWithId
    {
        private readonly ITaskMessage _message;
        private readonly IReportContext _context;

        private RPerson _author;
        private IList<RObject> _attachments;

        public RTaskMessage(ITaskMessage message, IReportContext context)
        {
            _message = message;
            _context = context;
        }

        public Guid Id => _message.Id;

        /// <summary>
        /// A null lookup result is not cached, so the context is asked again on the next read.
        /// </summary>
        public RPerson Author => _author ?? (_author = _context.GetPerson(_message.Author.Id));

        public string Text => _message.Text;

        public DateTime Created => _message.Created;

        /// <summary>
        /// Hidden from the debugger, so inspecting the object does not run the attachment lookup.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public IList<RObject> Attachments => _attachments ?? (_attachments = _context.GetObjects(_message.Attachments).ToList<RObject>());

        public override string ToString()
        {
            return Text;
        }
    }
}
