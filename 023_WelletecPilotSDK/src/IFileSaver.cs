/*
 * Writes an object's files to an output path and returns a list of strings. It comes in sync and
 * async forms, with optional FileSaverOptions.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Welletec.Pilot.SDK
{
    public interface IFileSaver
    {
        IList<string> SaveFile(IDataObject dataObject, string outputFilePath);
        /// <summary>
        /// The sync form needs this overload to pass options, whereas the async forms default
        /// options to null.
        /// </summary>
        IList<string> SaveFile(IDataObject dataObject, string outputFilePath, FileSaverOptions options);
        Task<IList<string>> SaveFileAsync(IDataObject dataObject, string outputFilePath, FileSaverOptions options = null);
        /// <summary>
        /// Picks a past version by its snapshot DateTime.
        /// </summary>
        Task<IList<string>> SaveFileVersionAsync(IDataObject dataObject, DateTime snapshot, string outputFilePath, FileSaverOptions options = null);
    }
}
