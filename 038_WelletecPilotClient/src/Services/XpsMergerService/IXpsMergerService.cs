/*
 * Contract for a service that creates merger tab content from a title provider, context, dialog
 * service and multi-select manager, and binds to a tab host. It also reports whether it is active
 * and accepts documents, either one DocumentInfo with a completion callback or a sequence of
 * IObject items.
 */
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Controls.Windows;
using System;
using System.Collections.Generic;
using DocumentInfo = Welletec.Pilot.DataModifier.DocumentInfo;

namespace Welletec.Pilot.Client.Services.XpsMergerService
{
    public interface IXpsMergerService
    {
        ITabContentVewModel CreateXpsMergerTab(ITitleChangeProvider titleChangeProvider, IContextWrapper context, IDialogService dialogService, IMultiSelectManager multiSelectManager);

        /// <summary>
        /// Get the Xps merger tab for the required tab host
        /// </summary>
        IXpsMergerTab GetXpsMergerTab(TabHostViewModel tabHostViewModel);
        void SetTabsService(TabHostViewModel tabHost);

        bool IsActive();

        /// <summary>
        /// The callback takes a bool, whose meaning each implementation defines.
        /// </summary>
        void AddDocument(DocumentInfo document, Action<bool> completedCallback);
        /// <summary>
        /// Unlike AddDocument, this takes no callback, so callers get no completion signal.
        /// </summary>
        void AddDocuments(IEnumerable<IObject> documents);
    }
}
