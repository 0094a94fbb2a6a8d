/*
 * Contract for an import operation that receives every collaborator as an argument: the repository
 * context, file saver, multi-select and XPS import managers, connection listener, dialog service
 * and navigation provider.
 */
using System;
using Welletec.Pilot.Client.DocumentImport;
using Welletec.Pilot.Client.Tools;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.Transport;
using Microsoft.Win32;

namespace Welletec.Pilot.Client.Services.FeatureService
{
    public interface IImportService
    {
        /// <summary>
        /// context is the projections repository's IContext.
        /// </summary>
        void Import(
            ProjectionsRepository.IContext context,
            IClientFileSaver clientFileSaver,
            IMultiSelectManager multiSelectManager,
            IXpsImportManager importerManager,
            IConnectionListener connectionListener,
            IDialogService dialogService,
            ProjectionsRepository.INavigationProvider navigationProvider);
    }
}
