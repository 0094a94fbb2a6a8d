using System;
using ProtoBuf;

namespace Welletec.Pilot.BimConverters.Core.ExternalQueue.ExternalTask
{
    /// <summary>
    /// What a "pilot.bim.model.check" task asks for: the model check journal to run.
    /// </summary>
    [ProtoContract]
    public class BimModelCheckExternalTaskData
    {
        [ProtoMember(1)]
        public Guid JournalId { get; set; }
    }
}
