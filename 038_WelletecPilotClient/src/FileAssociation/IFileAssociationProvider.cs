using System.Collections.Generic;
using Welletec.Pilot.Client.Tools;

namespace Welletec.Pilot.Client.FileAssociation
{
    /// <summary>
    /// Lists the applications that can open a given file extension.
    /// </summary>
    public interface IFileAssociationProvider
    {
        /// <param name="extension"> например txt </param>
        /// <returns> список доступных <see langword="приложений"/> </returns>
        IEnumerable<ApplicationInfo> GetApplicationsForExtension(string extension);

        /// <summary>
        /// Reads the association data before any query is made.
        /// </summary>
        void Load();
    }
}
