/*
 * Converts a point cloud file into chunked storage held by the data provider. Parse reads the file
 * header for a point count, sizes an in-memory cache, and opens a temporary store.
 * CalculateCloudInfo then makes one full pass to collect bounds, counts and whether colors or
 * intensities exist. GetParser picks a core parser typed by those flags, which does the main
 * parse. Parse then writes origin, scale and metadata strings, plus panorama assets and images for
 * E57 files. The temporary store is disposed and its path deleted in the finally block even when a
 * step throws; completion progress is reported only after success.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Aardvark.Base;
using Aardvark.Data.Points;
using Aardvark.Geometry.Points;
using Welletec.Pilot.Bim.ParserInterfaces;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimConverters.Core.ServerOperations;
using log4net;
using Welletec.Pilot.BimServer.ParserCloudPoints.Parser;
using Welletec.Pilot.BimServer.ParserCore;
using Welletec.Pilot.BimServer.ParserCloudPoints.E57;
using Welletec.Pilot.BimServer.ParserCloudPoints.PointDataAdapters;

using Uncodium.SimpleStore;

using Newtonsoft.Json;
using Welletec.Pilot.BimUtils.Panorama;

using Bim = Welletec.Pilot.DataClasses;

using static Welletec.Pilot.BimServer.ParserCloudPoints.CloudParseIssues;

namespace Welletec.Pilot.BimServer.ParserCloudPoints;

public class BimPointCloudParser : IBimParser {

  /// <summary>
  /// Key into the scale dictionary in CalculateCloudInfo, whose X component multiplies the base
  /// unit scale.
  /// </summary>
  const string SCALE = "posScale";

  // V3f positions (12) + C4b colors (4)
  private const long MAX_STORED_POINT_SIZE = sizeof(float) * 3 + sizeof(byte) * 4;

  /// <summary>
  /// Overflow is the estimated byte count that will not fit in the cache, at 16 bytes per point.
  /// For example, 10,000,000 points need 160,000,000 bytes; with a 100,000,000-byte cache the
  /// overflow is 60,000,000, so a SimpleDiskStore is opened with that overflow. When the cache
  /// covers every point, the default PointCloud store is opened instead.
  /// </summary>
  private static Aardvark.Data.Points.Storage OpenStore(string storePath, long pointCount, long cacheSize, Action<string[]> logLines) {
    var cache = new LruDictionary<string, object>(cacheSize);
    var overflow = pointCount * MAX_STORED_POINT_SIZE - cacheSize;
    return overflow <= 0
      ? PointCloud.OpenStore(storePath, cache, logLines, false)
      : new SimpleDiskStore(storePath, logLines, overflow).ToPointCloudStore(cache);
  }

  public Guid SettingsSourceObjectId { get; set; }
  public MeshSimplificationParams MeshSimplificationParams { get; set; }
  public BarSimplificationParams BarSimplificationParams { get; set; }
  public OptimizationParams OptimizationParams { get; set; }
  public TessellationOptimizationParams TessellationOptimizationParams { get; set; }
  public string SaveMeshesDirectory { get; set; }
  /// <summary>
  /// Both accessors throw, so any read or write of this property fails.
  /// </summary>
  public ModelPartPlacement MapPlacement {
    get => throw new NotSupportedException();
    set => throw new NotSupportedException();
  }

  /// <summary>
  /// Nothing to release here; Parse disposes its own storage.
  /// </summary>
  public void Dispose() { }

  public void Parse(ParsingArguments arguments, BimDataProvider dataProvider, BimProgress progress, IBimPathManager pathManager, ILog logger) {
    // Arguments of any other type return silently, without parsing or reporting progress.
    if (arguments is not BaseParsingArguments args) {
      return;
    }

    // This header read supplies the point count for sizing the cache, and it is checked again
    // later for E57 image metadata.
    var info = PointCloud.ParseFileInfo(args.FilePath, ParseConfig.Default);
    // A fresh Guid gives each call its own temporary path.
    var tmpPath = pathManager.GetBimServerTempPath(Guid.NewGuid().ToString());

    // Store log lines are discarded.
    Action<string[]> logLines = _ => {
    };

    var memoryLimit = PointCloudResources.GetMemoryLimit();
    var cacheSize = PointCloudResources.GetCacheSize(memoryLimit, info.PointCount);
    logger?.Info($"Point cloud processing: {info.PointCount} points, memory limit {memoryLimit / 1024 / 1024} MB, " +
      $"cache {cacheSize / 1024 / 1024} MB, {PointCloudResources.DegreeOfParallelism} threads.");

    var storage = OpenStore(tmpPath, info.PointCount, cacheSize, logLines);

    var parsingErrorDetails = new HashSet<CloudParseIssueType>();

    var pointCloudStorage = dataProvider.PointCloudStorage;
    try {
      // Classifications, normals and part indices are disabled, so only positions and color or
      // intensity data are imported.
      var config = ImportConfig.Default
        .WithStorage(storage)
        .WithKey("test")
        .WithEnabledClassifications(false)
        .WithEnabledNormals(false)
        .WithEnabledPartIndices(false);

      // This pass reads the whole file once before the parser reads it again.
      var cloudInfo = CalculateCloudInfo(args.FilePath, config.ParseConfig, parsingErrorDetails);

      var parser = GetParser(cloudInfo, storage, pathManager, logger);

      var result = parser.Parse(cloudInfo, config.ParseConfig, pointCloudStorage, progress, parsingErrorDetails);

      // The origin is the bounding box center; cloudInfo.box is already shifted by it, so the min
      // and max metadata are relative to this origin.
      pointCloudStorage.SetVirtualOrigin(new VirtualOrigin() {
        X = cloudInfo.centerPosition.X,
        Y = cloudInfo.centerPosition.Y,
        Z = cloudInfo.centerPosition.Z
      });
      pointCloudStorage.SetScale(cloudInfo.unitScale);

      // Every metadata value is a string; floating values use F10 with the invariant culture so
      // the decimal separator does not depend on the machine.
      pointCloudStorage.AddMetadata("version", 4.ToString());
      pointCloudStorage.AddMetadata("chunkPackLevel", result.effectivePackLevel.ToString());
      pointCloudStorage.AddMetadata("chunkCount", result.numberOfChunks.ToString());
      pointCloudStorage.AddMetadata("depth", 0.ToString());
      pointCloudStorage.AddMetadata("filename", Path.GetFileName(args.FilePath));
      pointCloudStorage.AddMetadata("description", "");

      // Degenerate chunks were left out of numberOfPoints, so all three counts here exclude them.
      pointCloudStorage.AddMetadata("inputPoints", cloudInfo.numberOfPoints.ToString());
      pointCloudStorage.AddMetadata("processedPoints", cloudInfo.numberOfPoints.ToString());
      pointCloudStorage.AddMetadata("projection", "");
      pointCloudStorage.AddMetadata("nodesCount", result.numberOfNodes.ToString());
      pointCloudStorage.AddMetadata("nodesPoints", cloudInfo.numberOfPoints.ToString());

      pointCloudStorage.AddMetadata("min", cloudInfo.box.Min.ToString("F10", CultureInfo.InvariantCulture));
      pointCloudStorage.AddMetadata("max", cloudInfo.box.Max.ToString("F10", CultureInfo.InvariantCulture));
      // With depth 0, the root bounds equal the cloud bounds.
      pointCloudStorage.AddMetadata("root_min", cloudInfo.box.Min.ToString("F10", CultureInfo.InvariantCulture));
      pointCloudStorage.AddMetadata("root_max", cloudInfo.box.Max.ToString("F10", CultureInfo.InvariantCulture));
      pointCloudStorage.AddMetadata("baseSpacing", cloudInfo.spacing.ToString("F10", CultureInfo.InvariantCulture));

      pointCloudStorage.AddMetadata("pointOffset", result.pointOffset.ToString());
      pointCloudStorage.AddMetadata("pointFormat", ((int)result.pointFormat).ToString());
      pointCloudStorage.AddMetadata("pointSize", result.pointSize.ToString());
      pointCloudStorage.AddMetadata("centerPoint", cloudInfo.centerPosition.ToString("F10", CultureInfo.InvariantCulture));
      pointCloudStorage.AddMetadata("scale", cloudInfo.unitScale.ToString("F10", CultureInfo.InvariantCulture));

      // Only E57 headers carry 2D images; each converted asset is stored as UTF-8 JSON under a new
      // Guid, and the ImageStore collects the image data they share so it is written once
      // afterwards.
      if (info is PointFileInfo<E57FileHeader> e57Info) {
        var cache = new ImageStore();
        foreach (var image in e57Info.Metadata?.E57Root?.Images2D ?? []) {
          var asset = PanoramaAssetConverter.ConvertFromE57(image, cache);
          pointCloudStorage.CreateFile(Guid.NewGuid(), ".panasset", Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(asset)));
        }

        foreach (var (guid, name, data) in cache.GetImages()) {
          pointCloudStorage.CreateFile(guid, Path.GetExtension(name), data);
        }
      }

      // An attribute is added only when the corresponding string is non-null.
      concatParseIssues(parsingErrorDetails, out var errors, out var warnings);

      if (errors != null) {
        pointCloudStorage.AddAttribute("bim_cloud_parse_errors", errors);
      }

      if (warnings != null) {
        pointCloudStorage.AddAttribute("bim_cloud_parse_warnings", warnings);
      }
    }
    finally {
      // The store is disposed before its path is deleted.
      storage.Dispose();
      File.Delete(tmpPath);
    }
    // Reached only when the try block did not throw.
    progress.Report(BimProgressStep.Progression.WithStage(ServerOperationStatus.Completed).WithProgress(100));
  }

  public void ParseDelta(ParsingArguments arguments, BimDataProvider dataProvider, BimProgress progress, IBimPathManager pathManager, ILog logger) {
    throw new NotSupportedException();
  }

  private static CloudInfo CalculateCloudInfo(string filePath, ParseConfig config, ICollection<CloudParseIssueType> parsingErrorDetails) {
    // The scale X factor is fixed at 1.0, so unitScale is always 1000.
    var unitScale = 1000.0;
    var scale = new Dictionary<string, V3d> {
      { SCALE, new V3d(1.0, 1.0, 1.0) }
    };
    unitScale *= scale[SCALE].X;

    long numberOfPoints = 0;
    var hasColors = false;
    var hasIntensities = false;
    var boxes = new List<Box3d>();

    var ext = Path.GetExtension(filePath)?.ToLower();
    var isE57 = ext == ".e57";

    // E57 intensities start at the 16-bit range; other formats start at 255 and may be raised
    // below.
    var intensityRange = isE57 ? (ushort)0xffff : (ushort)255;

    ParallelHelper.ForEachPipelined(PointCloud.Parse(filePath, config), (x, _) => {

      // Chunks with a degenerate box are flagged and skipped, adding nothing to the bounds, counts
      // or flags.
      if (x.BoundingBox.IsDegenerate()) {
        parsingErrorDetails.Add(CloudParseIssueType.DEGENERATE_CHUNKS);
        return;
      }

      boxes.Add(x.BoundingBox);

      numberOfPoints += x.Count;

      hasColors |= x.HasColors;
      hasIntensities |= x.HasIntensities;

      // Only the first 10,000 intensities of a chunk are sampled; one value above 255 switches the
      // range to 65535, and the check is then never repeated, so it stays there.
      if (hasIntensities && intensityRange != 65535) {
        intensityRange = x.Intensities.Take(10_000).Any(a => a > 255) ? (ushort)65535 : (ushort)255;
      }
    });

    // For example, chunk bounds spanning (0,0,0) to (10,4,2) give center (5,2,1), and the shifted
    // box runs from (-5,-2,-1) to (5,2,1).
    var box = new Box3d(boxes);

    var center = box.Center;
    box -= center;

    if (!hasColors) {
      parsingErrorDetails.Add(CloudParseIssueType.NO_COLOR);
      // NO_INTENSITY is reported only when colors are also missing.
      if (!hasIntensities) {
        parsingErrorDetails.Add(CloudParseIssueType.NO_INTENSITY);
      }
    }

    var size = box.Max - box.Min;
    // The largest extent divided by 128; a 10-unit extent gives 0.078125.
    var spacing = Math.Max(size.X, Math.Max(size.Y, size.Z)) / 128.0;

    return new CloudInfo() {
      numberOfPoints = numberOfPoints,
      numberOfChunks = boxes.Count,
      box = box,
      centerPosition = center,
      hasColors = hasColors,
      hasIntensities = hasIntensities,
      intensityRange = intensityRange,
      filePath = filePath,
      spacing = spacing,
      unitScale = unitScale,
    };
  }

  private static IBimPointCloudParser GetParser(CloudInfo info, Aardvark.Data.Points.Storage storage, IBimPathManager pathManager, ILog logger) {
    // Colors with intensities use C4b, colors alone C3b, intensities alone one byte per point, and
    // with neither the byte parser gets NoDataAdapter.
    if (info.hasColors && info.hasIntensities) {
      return new BimPointCloudParserCore<C4b, C4bAdapter>(storage, pathManager, logger);
    }
    if (info.hasColors) {
      return new BimPointCloudParserCore<C3b, C3bAdapter>(storage, pathManager, logger);
    }
    if (info.hasIntensities) {
      return new BimPointCloudParserCore<byte, ByteAdapter>(storage, pathManager, logger);
    }
    return new BimPointCloudParserCore<byte, NoDataAdapter>(storage, pathManager, logger);
  }
}
