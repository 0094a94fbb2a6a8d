/*
 * Reads a point cloud file laid out as a header, then NodesCount hierarchy records at NodeOffset,
 * then an optional chunk table at ChunkTableOffset holding a uint32 count followed by int64 offset
 * and int32 size pairs. Open constructs the reader, which loads the header, nodes and chunk table
 * at once. Node payloads are read on demand by ReadNodePayload, which adds the node's in-chunk
 * offset to its chunk's absolute offset. Header and node records are marshalled with the layouts
 * of the BinaryPointCloudWriter structs, so they must match what the writer emitted.
 */
using Welletec.Pilot.BimUtils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace Welletec.Pilot.BimServer.ParserCloudPoints;

public sealed class BinaryPointCloudReader : IDisposable
{
    private readonly FileStream _stream;
    private readonly BinaryReader _reader;

    public string FilePath { get; }

    public BinaryPointCloudWriter.Header FileHeader { get; private set; }

    public IReadOnlyList<BinaryPointCloudWriter.HierarchyNode> Nodes { get; private set; } = Array.Empty<BinaryPointCloudWriter.HierarchyNode>();

    public IReadOnlyList<ChunkEntry> Chunks { get; private set; } = Array.Empty<ChunkEntry>();

    private BinaryPointCloudReader(string path, FileStream stream)
    {
        FilePath = path;
        _stream = stream;
        // leaveOpen keeps the stream alive past the reader; Dispose closes both.
        _reader = new BinaryReader(_stream, System.Text.Encoding.UTF8, leaveOpen: true);
        // All metadata is loaded here, so format errors surface from Open.
        ReadAll();
    }

    public static BinaryPointCloudReader Open(string path)
    {
        if (string.IsNullOrWhiteSpace(path))
            throw new ArgumentNullException(nameof(path));

        // FileShare.Read lets other readers open the same file at the same time.
        var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
        return new BinaryPointCloudReader(path, fs);
    }

    private void ReadAll()
    {
        _stream.Seek(0, SeekOrigin.Begin);

        FileHeader = ReadStruct<BinaryPointCloudWriter.Header>(_reader);

        int nodeSize = Marshal.SizeOf<BinaryPointCloudWriter.HierarchyNode>();

        // Capacity is capped at int.MaxValue because the count is a ulong.
        var nodesList = new List<BinaryPointCloudWriter.HierarchyNode>((int)Math.Min(FileHeader.NodesCount, int.MaxValue));
        _stream.Seek(FileHeader.NodeOffset, SeekOrigin.Begin);

        for (ulong i = 0; i < FileHeader.NodesCount; i++)
        {
            var node = ReadStruct<BinaryPointCloudWriter.HierarchyNode>(_reader);
            nodesList.Add(node);
        }

        var chunksList = new List<ChunkEntry>();
        // An offset of 0 means the file has no chunk table.
        if (FileHeader.ChunkTableOffset > 0)
        {
            _stream.Seek(FileHeader.ChunkTableOffset, SeekOrigin.Begin);

            uint chunksCount = _reader.ReadUInt32();

            long remainingBytes = _stream.Length - _stream.Position;

            if (chunksCount != 0)
            {
                // The bytes after the count must split evenly into chunksCount entries, e.g. 48
                // bytes for 4 entries.
                if (remainingBytes % chunksCount != 0)
                    throw new InvalidDataException($"Chunk table size is inconsistent: remainingBytes={remainingBytes}, count={chunksCount}.");

                _ = checked((int)(remainingBytes / chunksCount));
            }

            for (int i = 0; i < chunksCount; i++)
            {
                var chunk = new ChunkEntry
                {
                    AbsoluteOffset = _reader.ReadInt64(),
                    SizeBytes = _reader.ReadInt32()
                };
                chunksList.Add(chunk);
            }

        }

        Nodes = nodesList;
        Chunks = chunksList;
    }

    /// <summary>
    /// Nodes with chunk -1 or size 0 have no payload and return an empty array. Otherwise the
    /// offset is computed with checked arithmetic and must lie within the file.
    /// </summary>
    public byte[] ReadNodePayload(in BinaryPointCloudWriter.HierarchyNode node)
    {
        if (node.ChunkId < 0 || node.SizeBytes == 0)
            return Array.Empty<byte>();

        if (node.ChunkId >= Chunks.Count)
            throw new InvalidDataException($"Node references ChunkId={node.ChunkId}, but chunk table contains only {Chunks.Count} entries.");

        long payloadOffset = checked(Chunks[node.ChunkId].AbsoluteOffset + node.OffsetInChunk);

        if (payloadOffset < 0 || payloadOffset > _stream.Length)
            throw new InvalidDataException($"Computed payload offset is out of range: {payloadOffset}.");

        _stream.Seek(payloadOffset, SeekOrigin.Begin);
        return _reader.ReadBytes(checked((int)node.SizeBytes));
    }

    /// <summary>
    /// Linear scan that returns the first match, or null when none matches.
    /// </summary>
    public BinaryPointCloudWriter.HierarchyNode? FindNodeByDataIndex(int dataIndex)
    {
        foreach (var n in Nodes)
            if (n.DataIndex == dataIndex) return n;
        return null;
    }

    public BinaryPointCloudWriter.HierarchyNode? FindNodeByIndex(int index)
    {
        foreach (var n in Nodes)
            if (n.Index == index) return n;
        return null;
    }

    /// <summary>
    /// Reads the marshalled size of T and copies it through an unmanaged buffer, which is freed in
    /// finally; a short read throws EndOfStreamException.
    /// </summary>
    private static T ReadStruct<T>(BinaryReader reader) where T : struct
    {
        int size = Marshal.SizeOf<T>();
        byte[] bytes = reader.ReadBytes(size);

        if (bytes.Length != size)
            throw new EndOfStreamException($"Failed to read struct {typeof(T).Name}: expected {size} bytes, got {bytes.Length}.");

        IntPtr ptr = Marshal.AllocHGlobal(size);
        try
        {
            Marshal.Copy(bytes, 0, ptr, size);
            return Marshal.PtrToStructure<T>(ptr);
        }
        finally
        {
            Marshal.FreeHGlobal(ptr);
        }
    }

    public void Dispose()
    {
        _reader.Dispose();
        _stream.Dispose();
    }
}
