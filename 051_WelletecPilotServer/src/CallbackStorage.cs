/*
 * Keeps unsent callback data per client token in memory and saves it across server restarts in a
 * file in a subfolder beside the executing assembly. The constructor loads and then deletes that
 * file. Enqueue stores a client's pending data, replacing any earlier entry, and Dequeue hands it
 * out once and forgets it. Dispose writes whatever is still held back to the file. Data for null
 * or empty tokens is never stored.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Transport;
using log4net;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.Server
{
    /// <summary>
    /// Stores callback data while clients are offline.
    /// Only the callback data received through <see cref="Enqueue"/> method is being stored.
    /// </summary>
    class CallbackStorage : IDisposable
    {
        private const string CALLBACKS_SUBFOLDER = ".callbacks";
        private const string CALLBACKS_NAME = "callbacks.dat";
        
        /// <summary>
        /// Maps each token to the pending byte arrays for that client; concurrent because Enqueue
        /// and Dequeue may be called from different threads.
        /// </summary>
        private readonly ConcurrentDictionary<string, byte[][]> _callbacks;
        private string _path;
        private readonly ILog _logger = LogManager.GetLogger(typeof(CallbackStorage));

        public CallbackStorage()
        {
            // InitPath throws PilotServerException when the folder cannot be created or the
            // assembly directory is unknown, so construction fails instead.
            InitPath();
            if (File.Exists(_path))
            {
                try
                {
                    using (var file = File.OpenRead(_path))
                    {
                        var callbacks = ProtoSerializer.Deserialize<List<KeyValuePair<string, byte[][]>>>(file);
                        _callbacks = new ConcurrentDictionary<string, byte[][]>(callbacks);
                    }
                    // The file is removed after loading so the same data is not loaded twice;
                    // Dispose writes a fresh one.
                    File.Delete(_path);
                }
                catch
                {
                    // Any read or parse failure deletes the file. If deserialization had already
                    // succeeded and only the delete failed, the loaded data is kept; otherwise
                    // storage starts empty.
                    FileUtils.SafeDelete(_path);
                    if (_callbacks == null)
                        _callbacks = new ConcurrentDictionary<string, byte[][]>();
                }
            }
            else
            {
                _callbacks = new ConcurrentDictionary<string, byte[][]>();
            }
        }

        /// <summary>
        /// Adds a callback data to the storage.
        /// </summary>
        /// <param name="token">The callback unique client session identifier.</param>
        public void Enqueue(string token, byte[][] unsentData)
        {
            if (string.IsNullOrEmpty(token))
                return;

            // Both the add and update paths store unsentData, so a second Enqueue for the same
            // token replaces the earlier data rather than appending to it.
            _callbacks.AddOrUpdate(token, s => unsentData, (t, d) => unsentData);
        }

        /// <summary>
        /// Gets callback unsent data for a client and removes it from storage.
        /// </summary>
        public byte[][] Dequeue(string token)
        {
            if (string.IsNullOrEmpty(token))
                return Array.Empty<byte[]>();

            // TryRemove makes retrieval one-shot: a second Dequeue for the same token returns an
            // empty array.
            if (_callbacks.TryRemove(token, out var unsentData))
                return unsentData;

            return Array.Empty<byte[]>();
        }

        public void Dispose()
        {
            try
            {
                // FileMode.Create truncates any existing file. Errors are logged and not rethrown,
                // so disposal always completes.
                using var file = File.Open(_path, FileMode.Create, FileAccess.Write);
                ProtoSerializer.Serialize(file, new ReadOnlyDictionary<string, byte[][]>(_callbacks));
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        private void InitPath()
        {
            var assemblyPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            if (!string.IsNullOrEmpty(assemblyPath))
            {
                var subFolderPath = Path.Combine(assemblyPath, CALLBACKS_SUBFOLDER);
                if (!Directory.Exists(subFolderPath))
                    if (!DirectoryHelper.CreateDirectory(subFolderPath))
                        throw new PilotServerException("Can not create a folder for session callbacks inside the server directory " + assemblyPath);

                _path = Path.Combine(subFolderPath, CALLBACKS_NAME);
            }
            else
                throw new PilotServerException("Can not create a folder for session callbacks inside the NULL server assembly directory");
        }
    }
}
