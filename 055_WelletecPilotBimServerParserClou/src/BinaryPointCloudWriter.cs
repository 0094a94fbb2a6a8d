/*
 * Builds a binary point-cloud file in one pass. A header placeholder is reserved at offset 0,
 * hierarchy nodes are appended at the stream's current position, point blocks go to offsets the
 * caller supplies, and a chunk table is appended at the end. The in-memory _header gathers
 * metadata and node bounds, and is written with its final values only when Dispose seeks back to
 * offset 0. Because nodes go wherever the stream position is, calling AddPointsDataForNode or
 * AddChunkEntries between node calls moves where later nodes land.
 */
using Aardvark.Base;
using Welletec.Pilot.BimUtils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace Welletec.Pilot.BimServer.ParserCloudPoints;

public class BinaryPointCloudWriter : IDisposable
{
    private readonly FileStream _fileStream;
    private readonly BinaryWriter _writer;
    /// <summary>
    /// Mutable copy of the file header. AddMetadata and AddNodeToHierarchy change it, and it
    /// reaches disk only in UpdateHeader.
    /// </summary>
    private Header _header;


    public BinaryPointCloudWriter(in string filename, bool isNewFile = true)
    { 
        if (filename.IsNullOrEmpty())
            throw new ArgumentNullException(nameof(filename));


        if (isNewFile && File.Exists(filename))
            File.Delete(filename);

        // Open file
        _fileStream = new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.Read);
        _writer = new BinaryWriter(_fileStream);

        // Writing the default header now moves the stream past its 136 bytes, so the first node
        // record starts exactly at NodeOffset.
        _header = new Header();
        // Reserve space for the header
        WriteStruct(_writer, _header);
    }

    #region Interfaces

    /// <summary>
    /// Appends one node record at the current stream position and widens the header bounds by its
    /// box. Coordinates are narrowed from double to float, so large values lose precision.
    /// </summary>
    public void AddNodeToHierarchy(int index, int dataIndex, byte type, byte mask, uint numPoints,
        int chunkId, uint offsetInChunk, uint sizeBytes,
        double xMin, double yMin, double zMin,
        double xMax, double yMax, double zMax)
    {
        var min = new float[] { (float)xMin, (float)yMin, (float)zMin };
        var max = new float[] { (float)xMax, (float)yMax, (float)zMax };

        var data = new HierarchyNode(index, dataIndex, chunkId, offsetInChunk, sizeBytes, numPoints, in min, in max, type, mask);
        WriteStruct(_writer, in data);
        // Takes the element-wise min/max against the running bounds. The bounds start at
        // float.MaxValue/MinValue, so a first node with min {1,2,3} yields {1,2,3}. A later
        // AddMetadata "min" or "max" replaces these accumulated values.
        _header.MinPoint = _header.MinPoint.Zip(min, Math.Min).ToArray();
        _header.MaxPoint = _header.MaxPoint.Zip(max, Math.Max).ToArray();
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct HierarchyNode
    {
        public int Index;
        public int DataIndex;
        public int ChunkId;
        public UInt32 OffsetInChunk;
        public UInt32 SizeBytes;
        public UInt32 NumPoints;
        public uint ChildNodesCount;
        /// <summary>
        /// Marshaled inline as three floats, so MinPoint and MaxPoint must hold three elements when
        /// written.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public float[] MinPoint;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public float[] MaxPoint;
        public byte Type;
        public byte Mask;
        public UInt16 Reserve2;

        public HierarchyNode(int index, int dataIndex, int chunkId, UInt32 offsetInChunk, UInt32 sizeBytes, UInt32 numPoints,
            in float[] min, in float[] max, byte type, byte mask, UInt32 childNodesCount = 0, UInt16 reserve2 = 0)
        {
            Index = index;
            DataIndex = dataIndex;
            ChunkId = chunkId;
            OffsetInChunk = offsetInChunk;
            SizeBytes = sizeBytes;
            NumPoints = numPoints;
            MinPoint = min;
            MaxPoint = max;
            Type = type;
            Mask = mask;
            ChildNodesCount = childNodesCount;
            Reserve2 = reserve2;
        }
    }

    /// <summary>
    /// Writes raw bytes at the absolute offset the caller gives, so the caller owns the layout.
    /// Afterwards the stream sits just past the data, which is where the next node record would go.
    /// </summary>
    public void AddPointsDataForNode(Int64 absoluteOffset, in byte[] data)
    {
        if (data == null)
            throw new ArgumentNullException(nameof(data));

        _fileStream.Seek(absoluteOffset, SeekOrigin.Begin);
        _writer.Write(data);
    }

    /// <summary>
    /// Appends the chunk table at the end of the file: a UInt32 count, then each entry marshaled as
    /// a struct. A null list writes nothing and leaves ChunkCount and ChunkTableOffset as they
    /// were; an empty list writes only a zero count.
    /// </summary>
    public void AddChunkEntries(IReadOnlyList<ChunkEntry> chunkEntries)
    {
        if(chunkEntries == null)
            return;

        _fileStream.Seek(0, SeekOrigin.End);
       
        _header.ChunkCount = (UInt32)chunkEntries.Count;
        // Points at the count prefix, not the first entry, which begins 4 bytes later.
        _header.ChunkTableOffset = _fileStream.Position; // offset of entity table

        // Write count of entries first
        _writer.Write((UInt32)chunkEntries.Count);
        foreach (var entry in chunkEntries)
            WriteStruct(_writer, in entry);
    }

    /// <summary>
    /// Maps metadata names, compared case-sensitively, onto header fields parsed with the To*
    /// string extensions. Names it does not recognize are ignored.
    /// </summary>
    public void AddMetadata(in string name, in string value)
    {
        if (name.Equals("version"))
        {
            _header.Version = value.ToUInt();
            return;
        }

        if (name.Equals("pointOffset"))
        {
            _header.PointOffset = value.ToLong();
            return;
        }

        if (name.Equals("nodesPoints"))
        {
            _header.NumPoints = value.ToULong();
            return;
        }

        if (name.Equals("nodesCount"))
        {
            _header.NodesCount = value.ToUInt();
            return;
        }

        if (name.Equals("depth"))
        {
            _header.Depth = value.ToUInt();
            return;
        }

        if (name.Equals("baseSpacing"))
        {
            _header.BaseSpacing = value.ToFloat();
            return;
        }

        if (name.Equals("scale"))
        {
            _header.Scale = value.ToDouble();
            return;
        }

        if (name.Equals("min"))
        {
            // Drops the first and last character and splits on commas, so "[1.5,2,3]" becomes
            // {1.5, 2, 3}. A value shorter than two characters makes Substring throw, and the list
            // must give three numbers to fit the three-float field.
            _header.MinPoint = value.Substring(1, value.Length - 2).Split(",").Select(x => x.ToFloat()).ToArray();
            return;
        }
        if (name.Equals("max"))
        {
            _header.MaxPoint = value.Substring(1, value.Length - 2).Split(",").Select(x => x.ToFloat()).ToArray();
            return;
        }
        if (name.Equals("root_min"))
        {
            _header.RootMinPoint = value.Substring(1, value.Length - 2).Split(",").Select(x => x.ToFloat()).ToArray();
            return;
        }
        if (name.Equals("root_max"))
        {
            _header.RootMaxPoint = value.Substring(1, value.Length - 2).Split(",").Select(x => x.ToFloat()).ToArray();
            return;
        }

        if (name.Equals("centerPoint"))
        {
            _header.CenterPoint = value.Substring(1, value.Length - 2).Split(",").Select(x => x.ToFloat()).ToArray();
            return;
        }

        if (name.Equals("pointFormat"))
        {
            _header.PointFormat = value.ToByte();
            return;
        }

        if (name.Equals("pointSize"))
        {
            _header.PointSize = value.ToByte();
            return;
        }
    }

    #endregion



    /// <summary>
    /// FileSize takes the stream length after all appends. The header has a fixed marshaled size,
    /// so rewriting it at offset 0 overwrites only the reserved placeholder.
    /// </summary>
    private void UpdateHeader()
    {
        // Update FileSize in header
        _header.FileSize = _fileStream.Length;

        // Rewrite header at the beginning
        _writer.Seek(0, SeekOrigin.Begin);
        WriteStruct(_writer, in _header);
    }

    /// <summary>
    /// Marshals the struct into a temporary unmanaged buffer of Marshal.SizeOf&lt;T&gt;() bytes and
    /// copies those out. The written bytes therefore follow the StructLayout and MarshalAs
    /// attributes, not the managed layout.
    /// </summary>
    private void WriteStruct<T>(BinaryWriter writer, in T structure) where T : struct
    {
        int size = Marshal.SizeOf<T>();
        IntPtr ptr = Marshal.AllocHGlobal(size);
        try
        {
            // fDeleteOld is false because the freshly allocated buffer holds no earlier structure
            // to clean up.
            Marshal.StructureToPtr(structure, ptr, fDeleteOld: false);
            byte[] bytes = new byte[size];
            Marshal.Copy(ptr, bytes, 0, size);
            writer.Write(bytes);
        }
        finally
        {
            // Freed in finally so a marshaling failure does not leak the buffer.
            Marshal.FreeHGlobal(ptr);
        }
    }

    /// <summary>
    /// The header on disk is correct only after this runs, so every node and metadata value must be
    /// added first. The writer is disposed before the stream it wraps.
    /// </summary>
    public void Dispose()
    {
        // Write updated header at the begin steam
        UpdateHeader();
        _writer.Dispose();
        _fileStream.Dispose();
    }

    /// <summary>
    /// Packed 136-byte header: 4-byte signature, 4-byte version, five 8-byte fields, three UInt32s,
    /// a float, a double, five 3-float arrays, two bytes and a 2-byte reserve.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Header
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] Signature;
        public UInt32 Version;
        public Int64 FileSize;
        public Int64 NodeOffset;
        public Int64 PointOffset;
        public Int64 ChunkTableOffset;
        public UInt64 NumPoints;
        public UInt32 NodesCount;
        public UInt32 ChunkCount;
        public UInt32 Depth;

        public float BaseSpacing;
        public double Scale;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public float[] MinPoint;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public float[] MaxPoint;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public float[] RootMinPoint;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public float[] RootMaxPoint;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public float[] CenterPoint;
        public byte PointFormat;
        public byte PointSize;

        /// <summary>
        /// With Pack = 1 nothing is padded automatically, so these two bytes take the total from
        /// 134 to 136.
        /// </summary>
        public UInt16 Reserve; // для выравнивания структуры

        public Header()
        {
            // Four ASCII bytes, matching the fixed 4-byte Signature field.
            Signature = Encoding.ASCII.GetBytes("PNTC");
            Version = 0;
            FileSize = 0;
            // Node records start right after the header, at byte 136.
            NodeOffset = Marshal.SizeOf<Header>();
            PointOffset = 0;
            ChunkTableOffset = 0;
            NumPoints = 0;
            NodesCount = 0;
            ChunkCount = 0;
            Depth = 0;
            BaseSpacing = 0;
            Scale = 0;
            // Seeded with extreme values so the min/max in AddNodeToHierarchy takes the first
            // node's box as is. If no node or metadata sets them, these extremes are what gets
            // written.
            MinPoint = new float[] { float.MaxValue, float.MaxValue, float.MaxValue };
            MaxPoint = new float[] { float.MinValue, float.MinValue, float.MinValue };
            RootMinPoint = new float[] { 0, 0, 0 };
            RootMaxPoint = new float[] { 0, 0, 0 };
            CenterPoint = new float[] { 0, 0, 0 };
            PointFormat = 0;
            PointSize = 0;
            Reserve = 0;
        }
    }
}
