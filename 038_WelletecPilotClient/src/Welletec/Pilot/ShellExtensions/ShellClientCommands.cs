/*
 * Command codes stored in a byte and numbered implicitly from 0 (GetIconState) to 15
 * (ShowDocument). Inserting or reordering members shifts every later code.
 */
namespace Welletec.Pilot.ShellExtensions
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public enum ShellClientCommands : byte
    {
        GetIconState,
        GetHistory,
        Commit,
        GetLatestVersion,
        Discard,
        Download,
        Revert,
        ShowSharingSettings,
        ShowHistory,
        Unmount,
        ShowRecycleBin,
        GetSubscribers,
        Subscribe,
        Unsubscribe,
        ShowProjectsExplorer,
        ShowDocument 
    }
}
