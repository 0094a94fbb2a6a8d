/*
 * Implements IXpsMergerService without merging anything. Creating a tab yields null, and each
 * lookup returns a new EmptyXpsMergerTab. IsActive reports false, and the setter and add methods
 * ignore their arguments. Callers that rely on tab content or on completion callbacks therefore
 * receive neither from this class.
 */
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.ProjectionsRepository;
using System;
using System.Collections.Generic;
using DocumentInfo = Welletec.Pilot.DataModifier.DocumentInfo;

namespace Welletec.Pilot.Client.Services.XpsMergerService
{
    class XpsMergerService : IXpsMergerService
    {
        #region Service

        public ITabContentVewModel CreateXpsMergerTab(VisualElements.Controls.Windows.ITitleChangeProvider titleChangeProvider, IContextWrapper context, IDialogService dialogService, IMultiSelectManager multiSelectManager)
        {
            // Callers get null here and must not use it as tab content.
            return null;
        }

        #endregion

        #region IXpsMergerService
        /// <inheritdoc />
        public IXpsMergerTab GetXpsMergerTab(TabHostViewModel tabHostViewModel)
        {
            // Each call creates a new instance, so two lookups for the same host are never the
            // same object.
            return new EmptyXpsMergerTab();
        }

        public void SetTabsService(TabHostViewModel tabHost)
        {

        }

        public bool IsActive()
        {
            return false;
        }

        /// <summary>
        /// completedCallback is not invoked here.
        /// </summary>
        public void AddDocument(DocumentInfo document, Action<bool> completedCallback)
        {

        }

        public void AddDocuments(IEnumerable<IObject> documents)
        {

        }
        #endregion

    }

    /// <summary>
    /// SaveTo writes no file and does not call onCompleted.
    /// </summary>
    public class EmptyXpsMergerTab : IXpsMergerTab
    {
        public void SaveTo(string filepath, Action onCompleted)
        {

        }
    }
}
