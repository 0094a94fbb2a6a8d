using System;
using Welletec.Pilot.Client.DocumentImport;
using Welletec.Pilot.Client.Tools;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.Transport;
using Microsoft.Win32;
using Attribute = Welletec.Pilot.DataClasses.Attribute;
using Type = Welletec.Pilot.DataClasses.Type;

namespace Welletec.Pilot.Client.Services.FeatureService
{
    /// <summary>
    /// Imports into the given context, with the services it needs passed in by the caller rather
    /// than resolved.
    /// </summary>
    public interface IImportService
    {
        /// <summary>
        /// context uses the global-namespace IContext, not a type of the same name from the
        /// imported namespaces.
        /// </summary>
        void Import(
            global::IContext context,
            IClientFileSaver clientFileSaver,
            IMultiSelectManager multiSelectManager,
            IXpsImportManager importerManager,
            IConnectionListener connectionListener,
            IDialogService dialogService,
            INavigationProvider navigationProvider);
    }
}
