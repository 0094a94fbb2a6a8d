/*
 * File event context: object title, object id, type id, file id and person id, plus the base
 * fields.
 */
using System;

namespace Welletec.Pilot.ServerExtensions.SDK
{
    public interface IFileContext : IBaseEventContext
    {
        string ObjectTitle { get; }

        Guid ObjectId { get; }

        int TypeId { get; }

        Guid FileId { get; }

        int PersonId { get; }
    }
}
