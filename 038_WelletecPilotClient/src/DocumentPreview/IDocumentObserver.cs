/*
 * Turns a document change or update into a preview model for display. The plain overload works
 * from a file name and returns IPreviewModel. The INFile overloads return IPreviewModelEx and also
 * need a fullscreen context store. The update path additionally receives the document's attributes
 * as DValue items. Every call is handed its collaborators as arguments (render host, access
 * checker, dialogs, projections repository, extensions service), while ExtensionsObserver is the
 * one piece of state the contract lets callers set.
 */
using System.Collections.Generic;
using Welletec.Pilot.Client.Compare;
using Welletec.Pilot.Client.Extensions;
using Welletec.Pilot.Client.FullscreenView;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DocumentComparer.Compare;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.XpsRender.Sdk;
using Welletec.Pilot.XpsRender.Signatures;
using Welletec.Pilot.XpsRender.Viewer;

namespace Welletec.Pilot.Client.DocumentPreview
{
    public interface IDocumentObserver
    {
        /// <summary>
        ///     Обработчик события смены документа. Создаёт новый документ и оповещает слушателей, если документ доступен.
        /// </summary>
        IPreviewModel DocumentChanged(
            string fileName,
            IAnnotationProxy annotationProxy, 
            IRenderHostApp renderHostApp,
            IAccessChecker accessChecker,
            IHandlerReciever handlerReciever,
            ILongProcessDialogManager longProcessDialogManager,
            ISdkRenderCommandsExtender sdkRenderCommandsExtender,
            IProjectionsRepository repository, 
            IExtensionsService extensionsService,
            IDialogService dialogService);

        /// <summary>
        /// The file to show is passed separately from the whole read-only file set, and the result
        /// is the extended IPreviewModelEx rather than IPreviewModel.
        /// </summary>
        IPreviewModelEx DocumentChanged(
            INFile newDisplayFile,
            IReadOnlyCollection<INFile> files,
            IAnnotationProxy annotationProxy,
            IRenderHostApp renderHostApp,
            IFullscreenContextStore fullscreenContextStore,
            IAccessChecker accessChecker,
            IHandlerReciever handlerReciever,
            ILongProcessDialogManager longProcessDialogManager,
            ISdkRenderCommandsExtender sdkRenderCommandsExtender,
            IProjectionsRepository repository,
            IExtensionsService extensionsService,
            IDialogService dialogService);

        /// <summary>
        /// Unlike DocumentChanged, the file set here is a read-only list of INFile, and the
        /// document's attributes arrive as DValue items.
        /// </summary>
        IPreviewModelEx DocumentUpdated(
            IReadOnlyList<INFile> documentName,
            INFile newDisplayFile,
            IAnnotationProxy annotationProxy,
            IRenderHostApp renderHostApp,
            IEnumerable<DValue> attributes,
            IFullscreenContextStore fullscreenStore,
            IAccessChecker accessChecker,
            IHandlerReciever handlerReciever,
            ILongProcessDialogManager longProcessDialogManager,
            ISdkRenderCommandsExtender sdkRenderCommandsExtender, 
            IProjectionsRepository repository,
            IExtensionsService extensionsService,
            IDialogService dialogService);

        /// <summary>
        /// isClosed defaults to false, so Clear() with no argument behaves as Clear(false).
        /// </summary>
        void Clear(bool isClosed = false);

        /// <summary>
        /// The compare manager, comparable-tab provider and tab are supplied together in one call.
        /// </summary>
        void InitComparableVariables(
            ICompareManager compareManager, 
            IComparableTabProvider provider, 
            ITab tab);

        /// <summary>
        /// Расширения, имеющие доступ к просмотру/текущему документу
        /// </summary>
        IExtensionsObserver ExtensionsObserver { get; set; }
    }
}
