/*
 * Implements the document merger contract as a set of no-ops. The tab factory returns null,
 * GetDocumentMergerTab hands out a fresh EmptyDocumentMergerTab, IsActive always reports false,
 * and the tab-host and add methods ignore their input. AddDocument never invokes
 * completedCallback, so a caller that waits on that callback is never called back.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Welletec.Pilot.Client.Controls;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.VisualElements.Controls.Windows;
using ClientDocumentInfo = Welletec.Pilot.DataModifier.DocumentInfo;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.VirtualFileSystem;
using Welletec.Pilot.XpsMerger;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Services.XpsMergerService
{
    class DocumentMergerService : IDocumentMergerService
    {
        public ITabContentVewModel CreateXpsMergerTab(ITitleChangeProvider titleChangeProvider, IContextWrapper context, IDialogService dialogService, IMultiSelectManager multiSelectManager)
        {
            return null;
        }

        public IDocumentMergerTab GetDocumentMergerTab(TabHostViewModel tabHostViewModel)
        {
            return new EmptyDocumentMergerTab();
        }

        public void SetTabsService(TabHostViewModel tabHost)
        {
        }

        public bool IsActive() { return false; }

        public void AddDocument(ClientDocumentInfo document, Action<bool> completedCallback)
        {
        }

        public void AddDocuments(IEnumerable<IObject> documents)
        {
        }
    }
}
