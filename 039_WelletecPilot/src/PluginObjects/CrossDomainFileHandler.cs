/*
 * Wraps an IFileHandler for calls from another application domain. Handle forwards the input file
 * and source and passes back the handler's result and its out list of output files unchanged.
 */
using System;
using System.Collections.Generic;
using System.Security.Permissions;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginObjects
{
    internal class CrossDomainFileHandler : MarshalByRefObject, IFileHandler
    {
        public CrossDomainFileHandler(IFileHandler fileHandler)
        {
            // Null is rejected at construction, so Handle always has a target.
            if (fileHandler == null)
            {
                throw new ArgumentNullException(nameof(fileHandler));
            }
            FileHandler = fileHandler;
        }

        internal IFileHandler FileHandler { get; }

        /// <summary>
        /// A null lease means the proxy never expires by timeout.
        /// </summary>
        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.Infrastructure)]
        public override object InitializeLifetimeService()
        {
            return null;
        }

        #region Implementation of IFileHandler

        public bool Handle(string inputFile, out List<string> outputFiles, FileHandlerSource source)
        {
            return FileHandler.Handle(inputFile, out outputFiles, source);
        }
        #endregion
    }
}
