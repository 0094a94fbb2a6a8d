/*
 * Declares one method that focuses the new message input.
 */
namespace Welletec.Pilot.Client.Chats.Chat
{
    public interface INewMessageFocusWaiter
    {
        void FocusNewMessageInput();
    }
}
