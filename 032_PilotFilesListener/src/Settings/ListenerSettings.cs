/*
 * XML-serializable holder for the download chunk size, a queue-clearing flag and connection
 * parameters, each a property over a private field.
 */
using Welletec.Pilot.Common.Connection;

namespace PilotFilesListener.Settings
{
    public class ListenerSettings
    {
        int _chunkSize;
        /// <summary>
        /// FilesController.Download uses this as the most bytes it requests per chunk.
        /// </summary>
        public int ChunkSize
        {
            get => _chunkSize;
            set => _chunkSize = value;
        }

        private bool _clearQueue;
        public bool ClearQueue
        {
            get => _clearQueue;
            set => _clearQueue = value;
        }

        private ConnectionParams _connectionParams;
        public ConnectionParams ConnectionParams
        {
            get => _connectionParams;
            set => _connectionParams = value;
        }
    }
}
