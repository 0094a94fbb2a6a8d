/*
 * Describes a tab feature. The caption, hint, icon and state handler describe the tab itself, and
 * a method builds the tab's WPF content for a tab id.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Welletec.Pilot.Client;
using Welletec.Pilot.Common;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.ObjectCard;

namespace Welletec.Pilot.ClientCore
{
    public interface ICamera360TabFeature
    {
        string TabCaption { get; }
        string TabHint { get; }
        ImageSource TabIcon { get; }
        ITabStateHandler TabStateHandler { get; }
        
        /// <summary>
        /// Every service the content needs arrives as a parameter on this call, alongside the tab
        /// id. The same call therefore receives repository, viewer, dialog, search, transition and
        /// dispatcher services.
        /// </summary>
        FrameworkElement GetContent(Guid tabId,
            ITabsService tabsService,
            IXpsViewerFactory xpsViewerFactory,
            IObjectModifier annotationsModifier,
            IObjectsRepository repository,
            IFileProvider fileProvider,
            IObjectCardControlProvider cardProvider,
            IPilotDialogService dialogService,
            ITypeConfigurationParser typeConfigurationParser,
            SDK.ITransitionManager transitionManager,
            ISearchService searchService,
            IContextThreadDispatcher dispatcher);

        string AlbumTypeName { get; }
    }
}
