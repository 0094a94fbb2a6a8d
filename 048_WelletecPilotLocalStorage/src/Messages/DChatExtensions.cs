using System;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage.Messages
{
    internal static class DChatExtensions
    {
        /// <summary>
        /// True for a chat the local storage knows only by id (a message came for it before the
        /// chat itself): it has no creator, name or creation date yet.
        /// </summary>
        public static bool IsUnknownChat(this DChat chat)
        {
            return chat.CreatorId == 0 && string.IsNullOrEmpty(chat.Name) && chat.CreationDateUtc == default(DateTime);
        }
    }
}
