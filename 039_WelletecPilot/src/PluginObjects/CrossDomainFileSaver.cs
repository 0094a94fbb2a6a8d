/*
 * Exported to MEF as IFileSaver and passed by reference across domains. Every save call is
 * forwarded to the wrapped IFileSaver. It does not override InitializeLifetimeService, unlike the
 * other wrappers here, so it keeps the default remoting lease.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginObjects
{
    [Export(typeof(IFileSaver))]
    public class CrossDomainFileSaver : MarshalByRefObject, IFileSaver
    {
        private readonly IFileSaver _fileSaver;

        public CrossDomainFileSaver(IFileSaver fileSaver)
        {
            // Null is rejected here, so every forwarding method has a target.
            if (fileSaver == null)
            {
                throw new ArgumentNullException(nameof(fileSaver));
            }
            _fileSaver = fileSaver;
        }

        #region Implementation of IFileSaver

        [Obsolete]
        public IList<string> SaveFile(IDataObject dataObject, string outputFilePath)
        {
            return _fileSaver.SaveFile(dataObject, outputFilePath);
        }

        [Obsolete]
        public IList<string> SaveFile(IDataObject dataObject, string outputFilePath, FileSaverOptions options)
        {
            return _fileSaver.SaveFile(dataObject, outputFilePath, options);
        }

        /// <summary>
        /// Passes null options to the wrapped saver's three-argument SaveFileAsync rather than
        /// calling its two-argument overload.
        /// </summary>
        public Task<IList<string>> SaveFileAsync(IDataObject dataObject, string outputFilePath)
        {
            return _fileSaver.SaveFileAsync(dataObject, outputFilePath, null);
        }

        public Task<IList<string>> SaveFileAsync(IDataObject dataObject, string outputFilePath, FileSaverOptions options)
        {
            return _fileSaver.SaveFileAsync(dataObject, outputFilePath, options);
        }

        /// <summary>
        /// The options default to null and are passed through unchanged, together with the snapshot
        /// time.
        /// </summary>
        public Task<IList<string>> SaveFileVersionAsync(IDataObject dataObject, DateTime snapshot, string outputFilePath, FileSaverOptions options = null)
        {
            return _fileSaver.SaveFileVersionAsync(dataObject, snapshot, outputFilePath, options);
        }

        #endregion
    }
}
