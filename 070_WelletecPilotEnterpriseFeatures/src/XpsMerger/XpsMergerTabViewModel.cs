/*
 * Provides the content of the document merger tab. The constructor checks its dependencies, sets
 * the tab icon and title, and builds the XpsMergerViewModel with new merge and numeration settings
 * and a dialog-based progress handler. It then restores saved settings into this instance. Most
 * tab lifecycle hooks do nothing, so location, organisation-unit and reconnect events leave the
 * tab as it is, and its tab state records only the tab type.
 */
using System;
using Welletec.Pilot.Client;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.VisualElements.Controls.Windows;
using Welletec.Pilot.Theme;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.ProjectionsRepository;
using System.Collections.Generic;
using Welletec.Pilot.Common;
using Welletec.Pilot.XpsRender.Merger;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.Client.XpsMerger;
using Welletec.Pilot.Client.Extensions;
using Welletec.Pilot.VirtualFileSystem;
using Welletec.Pilot.XpsMerger.Settings;

namespace Welletec.Pilot.EnterpriseFeatures.XpsMerger
{
    public class XpsMergerTabViewModel : PropertyChangedBase, ITabContentVewModel, ICanClose, ISupportSettingsSerialization
    {
        public XpsMergerTabViewModel(
            ITitleChangeProvider titleChangeProvider,
            IContextWrapper context,
            IConnectionListener connectionListener,
            IDialogService dialogService,
            IPilotStorage pilotStorage,
            IMultiSelectManager multiSelectManager,
            IExceptionListener exceptionListener,
            IExtensionsObserver extensionsObserver)
        {
            if (titleChangeProvider == null)
            {
                throw new ArgumentNullException(nameof(titleChangeProvider));
            }

            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            if (connectionListener == null)
            {
                throw new ArgumentNullException(nameof(connectionListener));
            }
            if (dialogService == null)
            {
                throw new ArgumentNullException(nameof(dialogService));
            }
            if (pilotStorage == null)
            {
                throw new ArgumentNullException(nameof(pilotStorage));
            }
            if (multiSelectManager == null)
            {
                throw new ArgumentNullException(nameof(multiSelectManager));
            }

            if (exceptionListener == null)
            {
                throw new ArgumentNullException(nameof(exceptionListener));
            }

            titleChangeProvider.ChangeTitle(Icons.Instance.XpsMergerIcon, Resources.DocumentMerger, string.Empty);

            var mergeSettings = new MergeSettings(new NumerationSettings());
            var progressHandler = new ProgressHandler(dialogService);
            XpsMergerViewModel = new XpsMergerViewModel(dialogService, context, connectionListener, multiSelectManager, exceptionListener, mergeSettings, extensionsObserver, progressHandler);

            // Restore runs last, after XpsMergerViewModel has been assigned.
            SettingsSerializer.Current.Restore(this);
        }

        public XpsMergerViewModel XpsMergerViewModel { get; }

        /// <summary>
        /// Closing is never refused, and bringIntoView is never called.
        /// </summary>
        public bool CanClose(Action bringIntoView)
        {
            return true;
        }

        /// <summary>
        /// The inner view model is disposed only when the tab is really closing; a plain clear
        /// leaves it untouched.
        /// </summary>
        public void Clear(bool isClose = false)
        {
            if (isClose)
                XpsMergerViewModel.Dispose();
        }

        public void NotifyOrgUnitChanged()
        {
        }

        public void OnLocationChanged()
        {
        }

        public void Reconnect(IContextWrapper context, IMultiSelectManager multiSelectManager)
        {
        }

        /// <summary>
        /// Returning false keeps the tab open across reconnects. Reconnect is empty, so the view
        /// model keeps the context it was built with.
        /// </summary>
        public bool CloseOnReconnect()
        {
            return false;
        }

        /// <summary>
        /// The saved state carries only the tab type, and ApplyTabState ignores incoming state, so
        /// no merger content passes through tab state.
        /// </summary>
        public TabS GetTabState()
        {
            return new TabS
            {
                TabType = TabType.XpsMerger
            };
        }

        public void ApplyTabState(TabS state)
        {
        }

        public bool NavigateTo(NavigationTarget navigationTarget)
        {
            return false;
        }

        public void SetIsActive(bool isActive)
        {
        }

        /// <summary>
        /// Constant, so every instance reports the same name for settings serialization.
        /// </summary>
        public string UniqueName => "XpsMergerTabViewModel";

        public void FillDefaultValues(Dictionary<string, object> defaultValuesByName)
        {
        }

        /// <summary>
        /// Returns false and leaves value unchanged for any version.
        /// </summary>
        public bool Convert(ref object value, int version)
        {
            return false;
        }

        public override string ToString()
        {
            return "AUIDXpsMergerTab";
        }
    }
}
