/*
 * Keeps one stream per DocumentUsageArea for a document, starting with the original stream given
 * to the constructor. Callers get PositionKeeperStream wrappers, so several readers can share one
 * stored stream without disturbing each other's position. CreateStream adds an empty memory
 * stream, which GetStream hides until it is registered. CloneStream lets two areas share one
 * stream. ModifyStream swaps in a fresh copy and keeps the old stream alive until Dispose.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;

namespace Welletec.Pilot.XpsRender.Tools
{
    public class DocumentContext : IDisposable
    {
        private readonly ConcurrentDictionary<DocumentUsageArea, Stream> _streams = new ConcurrentDictionary<DocumentUsageArea, Stream>();

        /// <summary>
        /// Holds streams replaced by ModifyStream. Wrappers handed out earlier can still point at
        /// them, so they are disposed only with the context.
        /// </summary>
        internal readonly ConcurrentBag<Stream> _abandonedStreams = new ConcurrentBag<Stream>();

        public DocumentContext(Stream originalStream)
        {
            _streams.TryAdd(DocumentUsageArea.Original, originalStream);
        }

        public RegistrableStream CreateStream(DocumentUsageArea area)
        {
            var stream = new RegistrableMemoryStream();
            // Each area can be created only once; a second call for the same area throws.
            if (!_streams.TryAdd(area, stream))
            {
                throw new InvalidOperationException("Stream with the same name has already been added.");
            }
            return new PositionKeeperStream(stream);
        }

        public Stream GetStream(DocumentUsageArea usageArea)
        {
            if (_streams.TryGetValue(usageArea, out var stream))
            {
                // A created stream stays hidden from readers, who get null, until Register is
                // called through its wrapper.
                if (stream is RegistrableMemoryStream ms && !ms.IsRegistered)
                {
                    return null;
                }
                return new PositionKeeperStream(stream);
            }
            return null;
        }

        public Stream CloneStream(DocumentUsageArea source, DocumentUsageArea destination)
        {
            if (_streams.TryGetValue(source, out var stream))
            {
                // Both areas now map to the same stream object, so writes through one area are
                // seen through the other.
                if (_streams.TryAdd(destination, stream))
                {
                    return GetStream(destination);
                }
                else
                {
                    throw new InvalidOperationException("Destination stream already exists");
                }
            }
            else
            {
                throw new InvalidOperationException("Source stream doesn't exist");
            }
        }

        public bool StreamExists(DocumentUsageArea usageArea)
        {
            return _streams.ContainsKey(usageArea);
        }

        public void Dispose()
        {
            foreach (var pair in _streams)
            {
                pair.Value.Dispose();
            }
            foreach (var stream in _abandonedStreams)
            {
                stream.Dispose();
            }
        }

        public RegistrableStream ModifyStream(DocumentUsageArea usageArea)
        {
            RegistrableStream stream;
            if (_streams.TryGetValue(usageArea, out var originalStream))
            {
                // This is the same lock PositionKeeperStream takes, so no wrapper read or write
                // can interleave with the copy.
                lock (originalStream)
                {
                    var newStream = new RegistrableMemoryStream();
                    var originalPosition = originalStream.Position;
                    originalStream.Position = 0;
                    originalStream.CopyTo(newStream);
                    _abandonedStreams.Add(_streams[usageArea]);
                    _streams[usageArea] = newStream;
                    // The position is restored because CopyTo leaves the original at its end. This
                    // matters for code that holds the raw stream rather than a wrapper.
                    originalStream.Position = originalPosition;
                    newStream.Position = 0;
                    stream = new PositionKeeperStream(newStream);
                }
            }
            else
            {
                throw new InvalidOperationException("There is no such stream.");
            }
            return stream;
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
    }
}
