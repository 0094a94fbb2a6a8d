/*
 * Runs one import over an XML tree asynchronously and completes with an ImportReport, reporting
 * progress and exceptions through handler properties; loaded objects are supplied separately.
 */
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DocumentComparer;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;

namespace Welletec.Pilot.Client.ProjectImport
{
    public interface IProjectImportWorker
    {
        /// <summary>
        /// These are settable properties, not events, so assigning one replaces any previous
        /// handler rather than adding to it.
        /// </summary>
        EventHandler OnNextElementStarted { get; set; }
        EventHandler<ExceptionEventArgs> OnExceptionOccured { get; set; }

        /// <summary>
        /// allId maps Guids to their XmlNode, and the caller passes the CancellationTokenSource
        /// itself rather than a token.
        /// </summary>
        Task<ImportReport> RunAsync(XmlNode root,
            Guid parentGuid,
            Dictionary<Guid, XmlNode> allId,
            INType parentType,
            CancellationTokenSource cancellationTokenSource,
            IXpsEqualityResolver resolver,
            IConnectionListener connectionListener);

        void SetLoadedObjects(List<IObject> loadedObjects);
    }
}
