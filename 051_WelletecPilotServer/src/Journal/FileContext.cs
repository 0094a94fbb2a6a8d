/*
 * Immutable record of a file-read event that implements IFileContext. Besides the common event
 * kind, server time, login and address, it carries the object title, type id, file id, person id
 * and object id, all set once by the constructor.
 */
using System;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ServerExtensions.SDK;

namespace Welletec.Pilot.Server.Journal
{
    internal class FileContext : IFileContext
    {
        public FileContext(EventKind eventKind, DateTime serverDateTime, string login, string address, string objTitle, int typeId, Guid fileId, int personId, Guid objectId)
        {
            EventKind = eventKind;
            ServerDateTime = serverDateTime;
            Login = login;
            IpAddress = address;
            // objTitle feeds ObjectTitle and address feeds IpAddress; the other arguments map to
            // the properties of the same name.
            ObjectTitle = objTitle;
            TypeId = typeId;
            FileId = fileId;
            PersonId = personId;
            ObjectId = objectId;
        }

        public EventKind EventKind { get; }
        public DateTime ServerDateTime { get; }
        public string IpAddress { get; }

        public string Login { get; }

        public string ObjectTitle { get; }

        public Guid ObjectId { get; }

        public int TypeId { get; }

        public Guid FileId { get; }

        public int PersonId { get; }
    }
}
