/*
 * Exposes the opened file names as an array and lets listeners subscribe for string notifications.
 */
using Welletec.Pilot.Client.PilotStorage.VirtualFileSystem;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.Client.PilotStorage
{
    public interface IOpenedFilesMonitor
    {
        void Subscribe(IListener<string> listener);

		string[] OpenedFileNames { get; }
	}
}
