using System;
using System.IO;
using System.Linq;
using log4net;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server.Config.UpdateScripts
{
    /// <summary>
    /// Update all parameters of <see cref="FileArchiveParameters"/> corresponded to
    /// the <see cref="FileArchiveParameters"/> compound style
    /// </summary>
    static class UpdateFileArchivesToCompoundInfo
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(UpdateFileArchivesToCompoundInfo));

        /// <summary>
        /// Each file archive listed at the databases 
        ///     must have <see cref="FileArchiveParameters.Id"/> property
        ///     filled with correct <see cref="Guid"/>
        /// This method scans each file archive folder to extract
        ///     marker file and resolve corresponded <see cref="Guid"/> from its name 
        /// When nothing found - new <see cref="Guid.NewGuid"/> is generated 
        /// </summary>
        public static bool Update(Configuration configuration)
        {
            _logger.Info($"{nameof(FileArchiveParameters)} update started");
            bool rs = false;
            foreach (var dbParameters in configuration.Databases)
            {
                // Only databases with exactly one archive folder are handled. Those with none or
                // several keep their Ids as they are.
                if (dbParameters.FileArchiveFolders.Count == 1)
                {
                    // An archive that already has an Id is never overwritten, so running this
                    // again is harmless.
                    if (dbParameters.FileArchiveFolders[0].Id.Equals(Guid.Empty))
                    {
                        dbParameters.FileArchiveFolders[0].Id = ExtractId(dbParameters.FileArchiveFolders[0].Folder);
                        dbParameters.FileArchiveFolders[0].IsWritable = true;
                        rs = true;
                    }
                }
            }

            // Set whether or not any archive changed. The return value tells only whether an Id
            // was assigned.
            configuration.Version = 3;
            _logger.Info($"{nameof(FileArchiveParameters)} update finished");
            return rs;
        }

        private static Guid ExtractId(string faFolder)
        {
            var rs = Guid.NewGuid();
            var dInfo = new DirectoryInfo(faFolder);
            if (dInfo.Exists)
            {
                // Zero or several marker files leave the freshly generated Guid in place.
                var files = dInfo.GetFiles("*.pilotfa").ToList();
                if (files.Count == 1)
                {
                    _logger.Info($"<.pilotfa> marker file is found {files[0].Name} in the folder {dInfo.FullName}");
                    // The "*.pilotfa" pattern ensures the name has a dot, so dotPos is never -1.
                    // For example, "<guid>.pilotfa" yields "<guid>".
                    var dotPos = files[0].Name.LastIndexOf('.');
                    if (!Guid.TryParse(files[0].Name.Substring(0, dotPos), out rs))
                        _logger.Warn($"<.pilotfa> marker file is NOT parsed correctly with the result {rs}");
                }
            }
            else _logger.Info($"GUID {rs} is constructed anew for FA in the folder {dInfo.FullName}");

            return rs;
        }
    }
}
