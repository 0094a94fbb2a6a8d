namespace Welletec.Pilot.Core.IPC
{
    /// <summary>
    /// A command and its data (e.g. UTF-8 text) as it crosses between processes.
    /// </summary>
    public class InterprocessCommand
    {
        public InterprocessCommand(IpcCommands id)
            : this(id, new byte[0])
        {
        }

        public InterprocessCommand(IpcCommands id, byte[] data)
        {
            Id = id;
            Data = data ?? new byte[0];
        }

        public IpcCommands Id { get; private set; }

        public byte[] Data { get; private set; }
    }
}
