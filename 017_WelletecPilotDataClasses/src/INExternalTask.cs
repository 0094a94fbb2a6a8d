/*
 * Record of an external task: ids of related object, project, source and group, type and handler
 * strings, state flags, initiator, timestamps and opaque task data.
 */
using System;

namespace Welletec.Pilot.DataClasses
{
    public interface INExternalTask : IProvideDto<DExternalTask>
    {
        Guid Id { get; }

        Guid? ObjectId { get; }

        Guid? ProjectId { get; }

        Guid? SourceId { get; }

        Guid? GroupId { get; }

        string Type { get; }

        ExternalTaskState State { get; }

        int InitiatorId { get; }

        DateTime DateCreated { get; }

        DateTime? DateStarted { get; }

        DateTime? DateFinished { get; }

        string Handler { get; }

        bool IsCanceled { get; }
  
        byte[] TaskData { get; }

        /// <summary>
        /// Progress alone is settable, so holders of the interface can update it.
        /// </summary>
        string Progress { get; set; }

        string Additional { get; }

    }
}
