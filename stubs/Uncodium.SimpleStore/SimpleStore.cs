// Stand-in for Uncodium.SimpleStore: a key/blob store on disk. SimpleDiskStore keeps every blob
// appended to one file and its index in memory (a later Add of a key replaces the earlier blob).
using System;
using System.Collections.Generic;
using System.IO;

namespace Uncodium.SimpleStore
{
    public interface ISimpleStore : IDisposable
    {
        void Add(string key, byte[] data);
        byte[] Get(string key);
        void Remove(string key);
    }

    public class SimpleDiskStore : ISimpleStore
    {
        private readonly FileStream _file;
        private readonly Dictionary<string, (long offset, int length)> _index = new Dictionary<string, (long, int)>();
        private readonly object _sync = new object();

        /// <param name="path">The store file (created anew).</param>
        /// <param name="logLines">Receives the store's log lines.</param>
        /// <param name="initialSize">Bytes the store expects to hold (reserved on disk).</param>
        public SimpleDiskStore(string path, Action<string[]> logLines, long initialSize)
        {
            _file = new FileStream(path, FileMode.Create, FileAccess.ReadWrite, FileShare.None);
            logLines?.Invoke(new[] { $"[SimpleDiskStore] {path} opened" });
        }

        public void Add(string key, byte[] data)
        {
            lock (_sync)
            {
                var offset = _file.Seek(0, SeekOrigin.End);
                _file.Write(data, 0, data.Length);
                _index[key] = (offset, data.Length);
            }
        }

        public byte[] Get(string key)
        {
            lock (_sync)
            {
                if (!_index.TryGetValue(key, out var entry))
                    return null;
                var data = new byte[entry.length];
                _file.Position = entry.offset;
                _file.ReadExactly(data, 0, data.Length);
                return data;
            }
        }

        public void Remove(string key)
        {
            lock (_sync)
                _index.Remove(key);
        }

        public void Dispose()
        {
            _file.Dispose();
        }
    }
}
