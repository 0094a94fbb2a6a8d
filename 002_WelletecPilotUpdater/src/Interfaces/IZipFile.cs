using System.Collections.Generic;

namespace Welletec.Pilot.Updater.Interfaces
{
    /// <summary>
    /// An update package: a zip whose files stand under its "source/" folder.
    /// </summary>
    public interface IZipFile
    {
        /// <summary>
        /// Names of the package's files, relative to its "source/" folder.
        /// </summary>
        ICollection<string> EntryFileNames { get; }

        void Read(string zipFilePath);

        /// <summary>
        /// The first of the names holding "{searchTag}{environment}.msi" (any letter case), or null.
        /// </summary>
        string GetSearchFile(ICollection<string> fileNameList, string searchTag, string environment);

        /// <summary>
        /// Unpacks the package's files into the folder of the zip file.
        /// </summary>
        void Unzip();
    }
}
