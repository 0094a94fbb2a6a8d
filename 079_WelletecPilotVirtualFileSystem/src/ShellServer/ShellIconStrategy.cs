using System.IO.Pipes;
using Welletec.Pilot.Core;

// ReSharper disable once CheckNamespace
namespace Welletec.Pilot.VirtualFileSystem.ShellServer
{
    /// <summary>
    /// Answers the shell's icon overlay requests: a path comes in, the drive's icon for it goes out
    /// as one byte (the default icon for a path the drive does not know).
    /// </summary>
    public class ShellIconStrategy : IShellServerCommunicateStrategy
    {
        private readonly IPilotStorage _storage;

        public ShellIconStrategy(IPilotStorage storage)
        {
            _storage = storage;
        }

        public void Communicate(PipeStream stream)
        {
            var path = stream.ReadString();
            if (path == null)
                return;

            var pathInfo = _storage.GetPathInfo(path);
            var icon = pathInfo?.Icon ?? default(PilotStorageIcon);
            stream.WriteByte((byte)icon);
            stream.Flush();
        }

        public void CommunicateLinux(PipeStream stream)
        {
            Communicate(stream);
        }
    }
}
