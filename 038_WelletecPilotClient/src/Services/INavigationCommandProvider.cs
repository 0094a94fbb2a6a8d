/*
 * Runs the chat navigation command for the chat identified by a Guid.
 */
using System;

namespace Welletec.Pilot.Client.Services
{
    public interface INavigationCommandProvider
    {
        void ExecuteChatNavigationCommand(Guid chatId);
    }
}
