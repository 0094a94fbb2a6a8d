/*
 * Turns one admin journal record into a display row. The server time is converted to local time
 * and the event kind to its name. The note is read from the protobuf-serialized details, whose
 * contract depends on the event kind.
 */
using System;
using System.IO;
using ProtoBuf;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.MyAdmin.ServerSettings.AdminActionJournal
{
    /// <summary>
    /// A row of the administrators' journal (AdminJournalView): when, who, from where, what, and a
    /// note read from the action's details (the error of a failed login, the administrator added,
    /// removed or changed).
    /// </summary>
    public class AdminJournalItem
    {
        public AdminJournalItem(DAdminAction action)
        {
            Id = action.Id;
            // ToLocalTime treats a value of Unspecified kind as UTC, so the row shows the server's
            // time in this machine's time zone.
            Date = action.ServerDateTime.ToLocalTime();
            Login = action.UserName;
            IpAddress = action.Ip;
            Action = action.EventKind.ToString();
            Note = GetNote(action);
        }

        public ulong Id { get; }

        public DateTime Date { get; }

        public string Login { get; }

        public string IpAddress { get; }

        public string Action { get; }

        public string Note { get; }

        private static string GetNote(DAdminAction action)
        {
            // Null or empty details give no note, so the deserializer never sees an empty buffer.
            if (action.AdditionalInfo == null || action.AdditionalInfo.Length == 0)
                return null;

            switch (action.EventKind)
            {
                case AdminEventKind.FailedLogin:
                    return Deserialize<DFailedAdminActionAdditional>(action.AdditionalInfo).ExceptionMessage;
                // Added and card-deleted events share one details contract, and only the user name
                // is shown for them.
                case AdminEventKind.AdminAdded:
                case AdminEventKind.AdminCardDeleted:
                    return Deserialize<DAdminChangedAdditional>(action.AdditionalInfo).UserName;
                case AdminEventKind.AdminChanged:
                    var changed = Deserialize<DAdminChangedAdditional>(action.AdditionalInfo);
                    // For example, old name "a" and new name "b" give "a -> b". Equal names, or an
                    // empty old name, give just the new name.
                    return changed.OldUserName == changed.UserName || string.IsNullOrEmpty(changed.OldUserName)
                        ? changed.UserName
                        : changed.OldUserName + " -> " + changed.UserName;
                default:
                    return null;
            }
        }

        private static T Deserialize<T>(byte[] data)
        {
            // The stream wraps the stored bytes and is disposed once the object is read.
            using (var stream = new MemoryStream(data))
                return Serializer.Deserialize<T>(stream);
        }
    }
}
