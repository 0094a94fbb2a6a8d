/*
 * Holds image names and bytes keyed by file Guid, then hands them back together as tuples.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.BimServer.ParserCloudPoints.E57
{
    class ImageStore
    {
        readonly Dictionary<Guid, (string name, byte[] img)> _images = new Dictionary<Guid, (string name, byte[] img)>();
        
        public void Add(Guid fileId, string name, byte[] bytes)
        {
            // Indexer assignment replaces any earlier entry for the same Guid instead of throwing.
            _images[fileId] = (name, bytes);
        }

        public IEnumerable<(Guid, string, byte[])> GetImages()
        {
            // The query is lazy, so it reads the dictionary on each enumeration, and calling Add
            // during enumeration throws.
            return _images.Select(x => (x.Key, x.Value.name, x.Value.img));
        }
    }
}
