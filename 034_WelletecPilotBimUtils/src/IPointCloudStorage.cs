/*
 * Declares a storage contract for point-cloud data: node hierarchy records with chunk locations
 * and bounding boxes, raw point bytes written at absolute offsets, chunk entries, metadata, and
 * files. It also inherits attribute provision and the cancelable, disposable IStorage contract.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.BimUtils
{
    public interface IPointCloudStorage : IBimAttributesProvider, IStorage
    {
        void AddNodeToHierarchy(
            int index,
            int dataIndex,
            byte type,
            byte mask,
            uint numPoints,
            int chunkId,
            uint offsetInChunk,
            uint sizeBytes,
            double xMin,
            double yMin,
            double zMin,
            double xMax,
            double yMax,
            double zMax);

        /// <summary>
        /// The in modifier only makes the array reference read-only, so an implementation can still
        /// change the array's contents.
        /// </summary>
        void AddPointsDataForNode(long absoluteOffset, in byte[] data);

        void AddChunkEntries(IReadOnlyList<ChunkEntry> chunkEntries);

        void AddMetadata(in string name, in string value);

        long GetByteOffset(int nodesCount);

        void CreateFile(Guid fileId, string extension, byte[] bytes);
    }
}
