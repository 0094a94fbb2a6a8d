/*
 * Keeps unsent notification payloads per client token so they can be handed over when the client
 * reconnects. The store is loaded from a file beside the server assembly when the object is
 * created. The file is deleted once it is read, and Dispose writes the store back to it. A token
 * maps to the latest batch only, and Dequeue removes it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using log4net;

namespace Welletec.Pilot.Server
{
    /// <summary>
    /// A storage for "unsent" callback's data in case of client session reconnnecting.
    /// </summary>
    /// <remarks>The unsent data are stored into the file on the disk at the server finishing
    /// and loaded from it (the file is deleted) at the server boot time</remarks>
    internal class CallbackStorage : IDisposable
    {
        private const string CALLBACKS_SUBFOLDER = ".callbacks";
        private const string CALLBACKS_NAME = "callbacks.dat";

        /// <summary>
        /// Maps a client token to its pending payloads. ConcurrentDictionary lets Enqueue and
        /// Dequeue run from any thread without extra locking.
        /// </summary>
        private readonly ConcurrentDictionary<string, byte[][]> _callbacks;
        private string _path;

        private static readonly ILog _logger = LogManager.GetLogger(typeof(CallbackStorage));

        public CallbackStorage()
        {
            InitPath();

            if (File.Exists(_path))
            {
                try
                {
                    using (var fileStream = File.OpenRead(_path))
                    {
                        // The file is read back as a list of key/value pairs and then turned into
                        // the dictionary.
                        var postponedCallbacks = ProtoSerializer.Deserialize<List<KeyValuePair<string, byte[][]>>>(fileStream);
                        _callbacks = new ConcurrentDictionary<string, byte[][]>(postponedCallbacks);
                    }

                    // Deleted after a successful load so the same batch is not restored twice on a
                    // later start.
                    File.Delete(_path);
                }
                catch
                {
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
        /// Add a items to the callback queue
        /// </summary>
        public void Enqueue(string token, byte[][] unsentData)
        {
            if (string.IsNullOrEmpty(token))
                return;

            // A new batch replaces any earlier batch for the token rather than being appended.
            // Empty or null tokens are silently ignored.
            _callbacks.AddOrUpdate(token, s => unsentData, (t, d) => unsentData);
        }

        /// <summary>
        /// Get the items from the callback queue by the client token and remove token from the queue
        /// </summary>
        public byte[][] Dequeue(string token)
        {
            // Callers always get an array, empty for a null token or an unknown one, so they can
            // iterate without a null check.
            if (string.IsNullOrEmpty(token))
                return Array.Empty<byte[]>();

            if (_callbacks.TryRemove(token, out var unsentData))
                return unsentData;

            return Array.Empty<byte[]>();
        }

        public void Dispose()
        {
            try
            {
                // FileMode.Create overwrites any file left from before. A failure here is logged
                // and not thrown, so shutdown goes on and the pending data is lost.
                using (var fs = File.Open(_path, FileMode.Create, FileAccess.Write))
                {
                    ProtoSerializer.Serialize(fs, new ReadOnlyDictionary<string, byte[][]>(_callbacks));
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        private void InitPath()
        {
            // The folder sits under the directory of the running assembly, not the working
            // directory.
            var location = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            if (!string.IsNullOrEmpty(location))
            {
                var folder = Path.Combine(location, CALLBACKS_SUBFOLDER);
                if (!Directory.Exists(folder))
                {
                    // Failing to create the folder throws from the constructor, so the storage is
                    // never created without a usable path.
                    if (!DirectoryHelper.CreateDirectory(folder, false))
                        throw new PilotServerException("Can not create a folder for session callbacks inside the server directory " + location);
                }

                _path = Path.Combine(folder, CALLBACKS_NAME);
            }
            else
            {
                throw new PilotServerException("Can not create a folder for session callbacks inside the NULL server assembly directory");
            }
        }

    }
}
