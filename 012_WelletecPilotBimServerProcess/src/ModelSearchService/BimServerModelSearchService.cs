/*
 * Prepares three index readers (search, node info, parent-to-children) from compressed index files
 * attached to model parts. ExtractIndexBm downloads each index into a new temporary directory and
 * extracts it. BuildReader then registers the extracted file with all three readers under the
 * model part id. Each BuildReader call creates new readers and stores them in the fields. Dispose
 * releases the readers held at that time and deletes every directory recorded in
 * _indexDirPathsToDelete.
 */
namespace Welletec.Pilot.BimServer.Process.ModelSearchService;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Welletec.Pilot.BimServer.Process.Data;
using Welletec.Pilot.BimServer.ParserCore;
using Welletec.Pilot.Bim.Search.SDK;
using Welletec.Pilot.Bim.Search.SDK.Searchers;
using Welletec.Pilot.Bim.Search.SDK.Services;
using Welletec.Pilot.BimUtils.BimModelChecker;
using Welletec.Pilot.BimUtils.CollisionDetector;
using Welletec.Pilot.DataClasses;
using log4net;

public class BimServerModelSearchService : IBimServerModelSearchService, IDisposable
{
    private readonly IFileStorage _fileProvider;
    private readonly IBimPathManager _pathManager;
    private readonly ILog _logger;
    private readonly IReadOnlyList<int> _supportedTypeIds;
    private IModelSearchIndexReader _reader;
    private INodeInfoIndexReader _infoReader;
    private IParentToChildrenIndexReader _parentToChildrenIndexReader;

    /// <summary>
    /// Maps a model part id to the temporary directory created for it by ExtractIndexBm, so that
    /// Dispose can delete it.
    /// </summary>
    private readonly Dictionary<Guid, string> _indexDirPathsToDelete = new();

    public BimServerModelSearchService(IFileStorage fileProvider, IBimPathManager pathManager, ILog logger, IEnumerable<int> supportedTypeIds)
    {
        _fileProvider = fileProvider;
        _pathManager = pathManager;
        _logger = logger;
        _supportedTypeIds = supportedTypeIds.ToList();
    }
    
    /// <summary>
    /// Creates the SearchIndexes folder under the server temp directory on any access if it is
    /// missing, so callers can create subdirectories in it straight away.
    /// </summary>
    public string IndexesCacheDirectory
    {
        get
        {
            var indexCacheDir = Path.Combine(_pathManager.GetBimServerTempDirectory(), "SearchIndexes");
            if (!Directory.Exists(indexCacheDir))
            {
                Directory.CreateDirectory(indexCacheDir);
            }

            return indexCacheDir;
        }
    }

    /// <summary>
    /// Unsupported type ids are skipped without any note. A supported part without an index file is
    /// also left out of the readers but listed in exceptions under the "Full rebuild is required"
    /// header, one line per part, for example "Wall, id: &lt;id&gt;;". exceptions stays null when
    /// no supported part lacks an index, including when modelParts is empty.
    /// </summary>
    public (IModelSearchIndexReader, INodeInfoIndexReader, IParentToChildrenIndexReader) BuildReader(List<INObject> modelParts, out string exceptions)
    {
        _reader = new ModelSearchIndexReader();
        _infoReader = new NodeInfoIndexReader();
        _parentToChildrenIndexReader = new ParentToChildrenIndexReader();
        StringBuilder? sb = null;
        foreach (var modelPart in modelParts)
        {
            if (!_supportedTypeIds.Contains(modelPart.TypeId)) //model part with not supported type
            {
                continue;
            }

            var (modelPartId, indexBmFile) = ExtractIndexBm(modelPart, out var missedIndexBmFileData);
            if (string.IsNullOrEmpty(indexBmFile)) // indexbm data base does not exists in model part
            {
                if (sb == null)
                {
                    sb = new StringBuilder();
                    sb.AppendLine("Full rebuild is required for model parts:");
                }
                sb.AppendLine(missedIndexBmFileData);
                continue;
            }

            // The same extracted file is given to all three readers. The node info reader throws
            // FileNotFoundException if the file is absent.
            _reader.AddIndex(modelPartId, indexBmFile);
            _infoReader.AddIndex(modelPartId, indexBmFile);
            _parentToChildrenIndexReader.AddIndex(modelPartId, indexBmFile);
        }

        exceptions = sb?.ToString();
        return (_reader, _infoReader, _parentToChildrenIndexReader);
    }
    
    /// <summary>
    /// Takes the first file whose name contains ".indexzbm2" as a substring. If the "name"
    /// attribute is missing, the interpolated name is empty. On success the index is extracted to
    /// "&lt;id&gt;.indexbm2" inside a new GUID-named directory, so repeated extractions never share
    /// a path.
    /// </summary>
    private (Guid modelPartId, string destination) ExtractIndexBm(INObject modelPartObj, out string? missedIndexBmFileData)
    {
        var indexFile = modelPartObj.ActualFileSnapshot.Files.FirstOrDefault(x => x.Name.Contains(".indexzbm2"));
        if (indexFile == null)
        {
            modelPartObj.Attributes.TryGetValue("name", out var name);
            missedIndexBmFileData = $"{name}, id: {modelPartObj.Id};";
            return new(Guid.Empty, string.Empty);
        }

        missedIndexBmFileData = null;

        var dirPath = Path.Combine(IndexesCacheDirectory, Guid.NewGuid().ToString());
        Directory.CreateDirectory(dirPath);
        // The directory is recorded before the download, so Dispose removes it even if the
        // download or extraction throws.
        _indexDirPathsToDelete[modelPartObj.Id] = dirPath;

        var filePath = Path.Combine(dirPath, $"{modelPartObj.Id}{".indexbm2"}");
        DownloadZipIndexFileAndExtractInto(indexFile, filePath);
        return new(modelPartObj.Id, filePath);
    }

    /// <summary>
    /// One GUID ties OpenFile and DeleteFile to the same storage copy. The extracted data is
    /// written to destination, and the storage copy is deleted afterwards.
    /// </summary>
    private void DownloadZipIndexFileAndExtractInto(INFile inFile, string destination)
    {
        var guid = Guid.NewGuid();
        using (var stream = File.Open(_fileProvider.OpenFile(inFile, guid).PhysicalPath, FileMode.Open))
        {
            SearchIndexReaderService.ExtractBmIndexesIntoFile(stream, destination);
        }
        _fileProvider.DeleteFile(guid);
    }

    /// <summary>
    /// The readers are disposed before the directories are deleted, so their SQLite connections are
    /// closed first.
    /// </summary>
    public void Dispose()
    {
        _parentToChildrenIndexReader?.Dispose();
        _infoReader?.Dispose();
        _reader?.Dispose();
        foreach (var (_, indexDirPathToDelete) in _indexDirPathsToDelete)
        {
            DeleteDirectorySafe(indexDirPathToDelete);
        }

        _indexDirPathsToDelete.Clear();
    }

    /// <summary>
    /// An IOException is logged and swallowed, so one undeletable directory does not stop Dispose
    /// from cleaning up the rest. Other exception types still propagate.
    /// </summary>
    private void DeleteDirectorySafe(string path)
    {
        try
        {
            if (Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }
        }
        catch (IOException e)
        {
            _logger.Error(e.Message, e);
        }
    }
}
