/*
 * Holds the streams of one opened document, keyed by DocumentUsageArea, together with the strategy
 * chosen for it. GetStream, CreateStream and ModifyStream return PositionKeeperStream wrappers
 * rather than the stored streams, so several readers can share one stream while each keeps its own
 * position. A stream made by CreateStream or ModifyStream stays invisible to GetStream until it is
 * registered, and after that it is read-only. Replaced and abandoned streams are kept until
 * Dispose, which closes the cached package and disposes everything the context holds.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Packaging;

namespace Welletec.Pilot.XpsRender.Tools
{
    public class DocumentContext : IDisposable
    {
        private readonly ConcurrentDictionary<DocumentUsageArea, Stream> _streams =
            new ConcurrentDictionary<DocumentUsageArea, Stream>();

        /// <summary>
        /// Streams taken out of _streams by ModifyStream or AbandonStream; wrappers handed out
        /// earlier may still point at them, so they are disposed only in Dispose.
        /// </summary>
        internal readonly ConcurrentBag<Stream> _abandonedStreams =
            new ConcurrentBag<Stream>();

        /// <summary>
        /// The package opened over the Original area, paired with the exact stored stream it came
        /// from so that a replacement of that stream can be detected.
        /// </summary>
        private (Package Package, Stream Stream) _cachedPackage;

        public DocumentContext(Stream originalStream, IDocumentStrategy strategy)
        {
            Strategy = strategy;
            _streams.TryAdd(DocumentUsageArea.Original, originalStream);
        }

        public IDocumentStrategy Strategy { get; }


        public T UseOriginalPackage<T>(Func<Package, T> func)
        {
            var stream = GetStream(DocumentUsageArea.Original);
            if (stream == null)
            {
                return func(null);
            }

            _streams.TryGetValue(DocumentUsageArea.Original, out Stream originalStream);
            // The package is reopened when nothing is cached yet, or when the Original stream has
            // been swapped, for example by ModifyStream(Original).
            if (_cachedPackage.Package == null && _cachedPackage.Stream == null
                             || _cachedPackage.Stream != originalStream)
            {
                _cachedPackage = (Package.Open(stream, FileMode.Open, FileAccess.Read), originalStream);
            }

            var apackage = _cachedPackage.Package;
            // Locking on the package serialises every func call made against it.
            lock (apackage)
            {
                return func(apackage);
            }
        }
        public RegistrableStream CreateStream(DocumentUsageArea area)
        {
            var memoryStream = new RegistrableMemoryStream();
            if (!_streams.TryAdd(area, memoryStream))
            {
                throw new InvalidOperationException("Stream with the same name has already been added.");
            }

            // Until the caller calls Register on the returned wrapper, GetStream for this area
            // returns null and the stream stays writable.
            return new PositionKeeperStream(memoryStream);
        }

        public Stream GetStream(DocumentUsageArea usageArea)
        {
            if (_streams.TryGetValue(usageArea, out Stream sourceStream))
            {
                if (sourceStream is RegistrableMemoryStream registrableStream && !registrableStream.IsRegistered)
                {
                    return null;
                }

                // Each call gives a fresh wrapper whose position starts at 0, independent of other
                // readers.
                return new PositionKeeperStream(sourceStream);
            }

            return null;
        }

        public Stream CloneStream(DocumentUsageArea source, DocumentUsageArea destination)
        {
            if (_streams.TryGetValue(source, out Stream sourceStream))
            {
                // Both areas now map to the same stream object; no bytes are copied.
                if (_streams.TryAdd(destination, sourceStream))
                {
                    return GetStream(destination);
                }
                throw new InvalidOperationException("Destination stream already exists");
            }
            throw new InvalidOperationException("Source stream doesn't exist");
        }

        public bool StreamExists(DocumentUsageArea usageArea)
        {
            return _streams.ContainsKey(usageArea);
        }

        public void Dispose()
        {
            _cachedPackage.Package?.Close();
            _cachedPackage = default;

            foreach (var stream in _streams)
            {
                stream.Value?.Dispose();
            }

            _streams.Clear();

            while (_abandonedStreams.TryTake(out Stream abandonedStream))
            {
                abandonedStream.Dispose();
            }
            
            IsDisposed = true;
        }

        public bool IsDisposed { get; private set; }

        public RegistrableStream ModifyStream(DocumentUsageArea usageArea)
        {
            if (_streams.TryGetValue(usageArea, out Stream sourceStream))
            {
                lock (sourceStream)
                {
                    var outputStream = new RegistrableMemoryStream();
                    var position = sourceStream.Position;
                    sourceStream.Position = 0;
                    sourceStream.CopyTo(outputStream);
                    // The new stream is unregistered, so GetStream for this area returns null
                    // until the returned wrapper is registered; the old stream gets its position
                    // back and is parked for disposal.
                    _abandonedStreams.Add(_streams[usageArea]);
                    _streams[usageArea] = outputStream;
                    sourceStream.Position = position;
                    outputStream.Position = 0;
                    return new PositionKeeperStream(outputStream);
                }
            }
            throw new InvalidOperationException("There is no such stream.");
        }

        public void RemoveStream(DocumentUsageArea area)
        {
            if (_streams.TryRemove(area, out var stream))
            {
                // A stream shared with another area through CloneStream stays alive for that area.
                if (!_streams.Values.Contains(stream))
                {
                    stream.Dispose();
                }
            }
        }

        public void AbandonStream(DocumentUsageArea area)
        {
            if (_streams.TryRemove(area, out var stream))
            {
                _abandonedStreams.Add(stream);
            }
        }
    }
}
