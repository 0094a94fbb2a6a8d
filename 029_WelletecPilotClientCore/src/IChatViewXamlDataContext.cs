/*
 * Data context shape that exposes a chat view model to a chat view.
 */
namespace Welletec.Pilot.ClientCore
{
    public interface IChatViewXamlDataContext
    {
        IChatViewXamlChatViewModel Chat { get; }
    }
}
