/*
 * Implements IPointCloudStorage by forwarding hierarchy nodes, point payloads, chunk entries and
 * metadata to a BinaryPointCloudWriter on the given path. File creation is forwarded to the
 * supplied delegate. GetByteOffset gives the byte position just past the header and a given number
 * of node records.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Welletec.Pilot.Bim.ParserInterfaces;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimServer.Process.ObjectCreate;
namespace Welletec.Pilot.BimServer.ParserCloudPoints;

public class BinaryPointCloudStorage : BimAttributesProvider, IPointCloudStorage
{
    private readonly Action<Guid, string, byte[]> _createFile;
    private readonly BinaryPointCloudWriter _binaryWriter;

    public BinaryPointCloudStorage(string path, Action<Guid, string, byte[]> createFile)
    {
        _createFile = createFile;
        _binaryWriter = new BinaryPointCloudWriter(path, true);
    }

    public void Dispose()
    {
        _binaryWriter?.Dispose();
    }

    public bool Canceled { get; set; }

    /// <summary>
    /// Nothing to prepare: writes go straight to the writer.
    /// </summary>
    public void InitTransaction() { }

    public void AddNodeToHierarchy(int index, int dataIndex, byte type, byte mask, uint numPoints, int chunkId, uint offsetInChunk, uint sizeBytes, double xMin, double yMin, double zMin, double xMax, double yMax, double zMax)
    {
        _binaryWriter.AddNodeToHierarchy(index, dataIndex, type, mask, numPoints, chunkId, offsetInChunk, sizeBytes, xMin, yMin, zMin, xMax, yMax, zMax);
    }

    /// <summary>
    /// The explicit interface members forward to the public ones, so both call paths reach the same
    /// writer.
    /// </summary>
    void IPointCloudStorage.AddPointsDataForNode(long absoluteOffset, in byte[] data)
    {
        AddPointsDataForNode(absoluteOffset, data);
    }

    public void AddPointsDataForNode(long absoluteOffset, in byte[] data)
    {
        _binaryWriter.AddPointsDataForNode(absoluteOffset, data);
    }

    public void AddChunkEntries(IReadOnlyList<ChunkEntry> chunkEntries)
    {
        _binaryWriter.AddChunkEntries(chunkEntries);
    }

    void IPointCloudStorage.AddMetadata(in string name, in string value)
    {
        AddMetadata(name, value);
    }

    public void AddMetadata(in string name, in string value)
    {
        _binaryWriter.AddMetadata(name, value);
    }

    public void CreateFile(Guid fileId, string extension, byte[] bytes)
    {
        _createFile(fileId, extension, bytes);
    }

    public long GetByteOffset(int nodesCount)
    {
        // Uses marshalled struct sizes, e.g. 10 nodes give the header size plus 10 times the node
        // record size.
        return Marshal.SizeOf(typeof(BinaryPointCloudWriter.Header)) + nodesCount * Marshal.SizeOf(typeof(BinaryPointCloudWriter.HierarchyNode));
    }

}
