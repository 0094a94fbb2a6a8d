// Stand-in for Aardvark.Data.Points and Aardvark.Geometry.Points (the Aardvark platform's point
// cloud import and store). Reading works for uncompressed LAS files (point formats 0 to 3, read
// here as the LAS specification gives them); LAZ, E57 and the other formats Aardvark reads are not
// available here (NotSupportedException). The store keeps its blobs in memory, or in a
// Uncodium.SimpleStore disk store when one is given.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Aardvark.Base;
using Uncodium.SimpleStore;

namespace Aardvark.Data.Points
{
    /// <summary>A block of points read from a file.</summary>
    public class Chunk
    {
        public Chunk(IList<V3d> positions, IList<C4b> colors, IList<int> intensities)
        {
            Positions = positions;
            Colors = colors;
            Intensities = intensities;
            BoundingBox = Box3d.FromPoints(positions);
        }

        public IList<V3d> Positions { get; }
        public IList<C4b> Colors { get; }
        public IList<int> Intensities { get; }
        public bool HasColors => Colors != null;
        public bool HasIntensities => Intensities != null;
        public int Count => Positions.Count;
        public Box3d BoundingBox { get; }
    }

    public class ParseConfig
    {
        public static ParseConfig Default { get; } = new ParseConfig(1 << 20);

        public ParseConfig(int maxChunkPointCount)
        {
            MaxChunkPointCount = maxChunkPointCount;
        }

        public int MaxChunkPointCount { get; }
    }

    /// <summary>What a file's header tells before its points are read.</summary>
    public class PointFileInfo
    {
        public PointFileInfo(string fileName, long pointCount, Box3d bounds)
        {
            FileName = fileName;
            PointCount = pointCount;
            Bounds = bounds;
        }

        public string FileName { get; }
        public long PointCount { get; }
        public Box3d Bounds { get; }
    }

    public class PointFileInfo<T> : PointFileInfo
    {
        public PointFileInfo(string fileName, long pointCount, Box3d bounds, T metadata)
            : base(fileName, pointCount, bounds)
        {
            Metadata = metadata;
        }

        public T Metadata { get; }
    }

    /// <summary>The metadata of an E57 file (E57 is not read here).</summary>
    public class E57FileHeader
    {
        public ASTM_E57.E57Root E57Root { get; set; }
    }

    /// <summary>
    /// Blob store for the point cloud import: byte arrays by key, with an LRU cache in front.
    /// </summary>
    public class Storage : IDisposable
    {
        private readonly Dictionary<string, byte[]> _memory;
        private readonly ISimpleStore _store;

        internal Storage(ISimpleStore store, LruDictionary<string, object> cache)
        {
            _store = store;
            _memory = store == null ? new Dictionary<string, byte[]>() : null;
            Cache = cache;
        }

        public LruDictionary<string, object> Cache { get; }

        public bool HasCache => Cache != null;

        public void Add(string key, byte[] data)
        {
            if (_store != null)
                _store.Add(key, data);
            else
                lock (_memory)
                    _memory[key] = data;
        }

        public byte[] GetByteArray(string key)
        {
            if (_store != null)
                return _store.Get(key);
            lock (_memory)
                return _memory.TryGetValue(key, out var data) ? data : null;
        }

        public void f_remove(string key)
        {
            if (_store != null)
                _store.Remove(key);
            else
                lock (_memory)
                    _memory.Remove(key);
        }

        public void Dispose()
        {
            _store?.Dispose();
            _memory?.Clear();
        }
    }

    public static class StorageExtensions
    {
        public static Storage ToPointCloudStore(this ISimpleStore store, LruDictionary<string, object> cache) => new Storage(store, cache);
    }
}

namespace Aardvark.Geometry.Points
{
    using Aardvark.Data.Points;

    public class ImportConfig
    {
        public static ImportConfig Default { get; } = new ImportConfig();

        public ParseConfig ParseConfig { get; private set; } = ParseConfig.Default;
        public Storage Storage { get; private set; }
        public string Key { get; private set; }
        public bool EnabledClassifications { get; private set; } = true;
        public bool EnabledNormals { get; private set; } = true;
        public bool EnabledPartIndices { get; private set; } = true;

        private ImportConfig Copy() => (ImportConfig)MemberwiseClone();

        public ImportConfig WithStorage(Storage storage) { var c = Copy(); c.Storage = storage; return c; }
        public ImportConfig WithKey(string key) { var c = Copy(); c.Key = key; return c; }
        public ImportConfig WithEnabledClassifications(bool enabled) { var c = Copy(); c.EnabledClassifications = enabled; return c; }
        public ImportConfig WithEnabledNormals(bool enabled) { var c = Copy(); c.EnabledNormals = enabled; return c; }
        public ImportConfig WithEnabledPartIndices(bool enabled) { var c = Copy(); c.EnabledPartIndices = enabled; return c; }
    }

    public static class PointCloud
    {
        /// <summary>An in-memory store (the path is not written).</summary>
        public static Storage OpenStore(string path, LruDictionary<string, object> cache, Action<string[]> logLines, bool readOnly) =>
            new Storage(null, cache);

        public static PointFileInfo ParseFileInfo(string fileName, ParseConfig config)
        {
            var header = LasReader.ReadHeader(fileName);
            return new PointFileInfo(fileName, header.PointCount, header.Bounds);
        }

        public static IEnumerable<Chunk> Parse(string fileName, ParseConfig config) => LasReader.ReadChunks(fileName, config.MaxChunkPointCount);
    }

    /// <summary>Uncompressed LAS 1.0-1.4 files with point data formats 0 to 3.</summary>
    internal static class LasReader
    {
        internal sealed class Header
        {
            public uint OffsetToPoints;
            public byte Format;
            public ushort RecordLength;
            public long PointCount;
            public V3d Scale, Offset;
            public Box3d Bounds;
        }

        private static void CheckFormat(string fileName)
        {
            var ext = Path.GetExtension(fileName)?.ToLowerInvariant();
            if (ext != ".las")
                throw new NotSupportedException($"Point cloud format '{ext}' is not available here (only uncompressed LAS is read).");
        }

        public static Header ReadHeader(string fileName)
        {
            CheckFormat(fileName);
            using var br = new BinaryReader(File.OpenRead(fileName));
            return ReadHeader(br);
        }

        private static Header ReadHeader(BinaryReader br)
        {
            if (new string(br.ReadChars(4)) != "LASF")
                throw new InvalidDataException("Not a LAS file.");
            br.BaseStream.Position = 96;
            var h = new Header { OffsetToPoints = br.ReadUInt32() };
            br.ReadUInt32(); // number of variable length records
            h.Format = br.ReadByte();
            h.RecordLength = br.ReadUInt16();
            h.PointCount = br.ReadUInt32();
            br.BaseStream.Position = 131;
            h.Scale = new V3d(br.ReadDouble(), br.ReadDouble(), br.ReadDouble());
            h.Offset = new V3d(br.ReadDouble(), br.ReadDouble(), br.ReadDouble());
            var maxX = br.ReadDouble(); var minX = br.ReadDouble();
            var maxY = br.ReadDouble(); var minY = br.ReadDouble();
            var maxZ = br.ReadDouble(); var minZ = br.ReadDouble();
            h.Bounds = new Box3d(new V3d(minX, minY, minZ), new V3d(maxX, maxY, maxZ));
            if ((h.Format & 0x3F) > 3)
                throw new NotSupportedException($"LAS point data format {h.Format} is not available here.");
            return h;
        }

        public static IEnumerable<Chunk> ReadChunks(string fileName, int maxChunkPointCount)
        {
            CheckFormat(fileName);
            using var br = new BinaryReader(File.OpenRead(fileName));
            var h = ReadHeader(br);
            var format = h.Format & 0x3F;
            var hasColors = format == 2 || format == 3;
            var colorOffset = format == 2 ? 20 : 28;
            long read = 0;
            while (read < h.PointCount)
            {
                var n = (int)Math.Min(maxChunkPointCount, h.PointCount - read);
                var positions = new V3d[n];
                var intensities = new int[n];
                var colors = hasColors ? new C4b[n] : null;
                for (var i = 0; i < n; i++)
                {
                    br.BaseStream.Position = h.OffsetToPoints + (read + i) * h.RecordLength;
                    var record = br.ReadBytes(h.RecordLength);
                    positions[i] = new V3d(
                        BitConverter.ToInt32(record, 0) * h.Scale.X + h.Offset.X,
                        BitConverter.ToInt32(record, 4) * h.Scale.Y + h.Offset.Y,
                        BitConverter.ToInt32(record, 8) * h.Scale.Z + h.Offset.Z);
                    intensities[i] = BitConverter.ToUInt16(record, 12);
                    if (hasColors)
                        colors[i] = new C4b(
                            (byte)(BitConverter.ToUInt16(record, colorOffset) >> 8),
                            (byte)(BitConverter.ToUInt16(record, colorOffset + 2) >> 8),
                            (byte)(BitConverter.ToUInt16(record, colorOffset + 4) >> 8),
                            (byte)255);
                }
                read += n;
                yield return new Chunk(positions, colors, intensities.Any(x => x != 0) ? intensities : null);
            }
        }
    }
}

namespace ASTM_E57
{
    // The E57 metadata tree Aardvark reads from an E57 file (not read here): the members the
    // panorama conversion reads.
    public class E57Root
    {
        public E57Image2D[] Images2D { get; set; }
    }

    public class E57Quaternion
    {
        public double W, X, Y, Z;
    }

    public class E57Translation
    {
        public double X, Y, Z;
    }

    public class E57RigidBodyTransform
    {
        public E57Quaternion Rotation { get; set; }
        public E57Translation Translation { get; set; }
    }

    public class E57DateTime
    {
        public DateTimeOffset DateTime { get; set; }
    }

    public class E57Image2D
    {
        public string Guid { get; set; }
        public string Name { get; set; }
        public string AssociatedData3DGuid { get; set; }
        public E57DateTime AcquisitionDateTime { get; set; }
        public string SensorVendor { get; set; }
        public string SensorModel { get; set; }
        public string SensorSerialNumber { get; set; }
        public E57RigidBodyTransform Pose { get; set; }
        public E57SphericalRepresentation SphericalRepresentation { get; set; }
        public E57CylindricalRepresentation CylindricalRepresentation { get; set; }
        public E57PinholeRepresentation PinholeRepresentation { get; set; }
        public E57VisualReferenceRepresentation VisualReferenceRepresentation { get; set; }
    }

    public abstract class E57ImageRepresentation
    {
        public int ImageWidth { get; set; }
        public int ImageHeight { get; set; }
        public byte[] JpegImage { get; set; }
        public byte[] PngImage { get; set; }
    }

    public class E57SphericalRepresentation : E57ImageRepresentation { }

    public class E57VisualReferenceRepresentation : E57ImageRepresentation { }

    public class E57CylindricalRepresentation : E57ImageRepresentation
    {
        public double Radius { get; set; }
        public double PrincipalPointY { get; set; }
    }

    public class E57PinholeRepresentation : E57ImageRepresentation
    {
        public double FocalLength { get; set; }
        public double PrincipalPointX { get; set; }
        public double PrincipalPointY { get; set; }
        public double PixelWidth { get; set; }
        public double PixelHeight { get; set; }
    }
}
