/*
 * Task-returning versions of three of the IMessagesBackend operations; loading chat members has no
 * counterpart here.
 */
namespace Welletec.Pilot.DataModifier
{
    using System;
    using System.Threading.Tasks;

    public interface IMessagesBackendAsync
    {
        Task SendMessageAsync(DataClasses.INMessage message);

        Task TypingMessageAsync(Guid chatId);

        Task CheckIsOnlineAsync(int personId);
    }
}
