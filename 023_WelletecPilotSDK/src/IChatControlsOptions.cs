/*
 * Chat control options: three flags, each with a With method that returns IChatControlsOptions, so
 * settings chain from NewChatControlOptions.
 */
namespace Welletec.Pilot.SDK
{
    public interface IChatControlsOptions
    {
        bool ShowChatInfo { get; }
        bool ShowTabHeaders { get; }
        bool ShowObjectCaption { get; }
        IChatControlsOptions WithShowChatInfo(bool value);
        IChatControlsOptions WithShowTabHeaders(bool value);
        IChatControlsOptions WithShowObjectCaption(bool value);
    }
}
