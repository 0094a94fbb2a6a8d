using System;
using System.Collections.Generic;

namespace Welletec.Pilot.Common
{
    /// <summary>
    /// An unsent message of a task's chat: its text and attachments.
    /// </summary>
    [Serializable]
    public class TaskMessageS
    {
        public Guid MessageId { get; set; }

        public string Text { get; set; }

        public List<Guid> Attachments { get; set; }
    }
}
