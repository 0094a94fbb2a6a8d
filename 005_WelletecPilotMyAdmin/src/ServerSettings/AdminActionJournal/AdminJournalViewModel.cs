using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.MyAdmin.UserActionJournal;
using Welletec.Pilot.VisualElements.Controls.Windows;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.MyAdmin.ServerSettings.AdminActionJournal
{
    /// <summary>
    /// The server settings' page of the administrators' journal (AdminJournalView): the server's
    /// latest administrator actions, read again each time the page becomes active.
    /// </summary>
    public class AdminJournalViewModel : PropertyChangedBase, ITitleProvider
    {
        private const int PageSize = 500;

        private readonly IServerAdministrator _serverAdministrator;
        private readonly IDialogService _dialogService;
        private IColumnsVisibilityListener _columnsVisibilityListener;

        public AdminJournalViewModel(string title, IServerAdministrator serverAdministrator, IDialogService dialogService)
        {
            Title = title;
            _serverAdministrator = serverAdministrator;
            _dialogService = dialogService;
        }

        public string Title { get; }

        public ObservableCollection<AdminJournalItem> Items { get; } = new ObservableCollection<AdminJournalItem>();

        /// <summary>
        /// The grid's columns in the order the view shows them.
        /// </summary>
        public List<JournalColumnInfo> OrderedColumnsInfo { get; set; }

        public void OnIsActiveChanged(bool isActive)
        {
            if (isActive)
                Refresh();
        }

        public void SetColumnsVisibilityListener(IColumnsVisibilityListener listener)
        {
            _columnsVisibilityListener = listener;
        }

        /// <summary>
        /// The journal keeps no settings of its own; the view saves its layout.
        /// </summary>
        public void SaveSettings()
        {
        }

        private void Refresh()
        {
            try
            {
                var actions = _serverAdministrator.GetAdminJournalItems(new AdminJournalRequest { Count = PageSize });
                Items.Clear();
                foreach (var action in actions)
                    Items.Add(new AdminJournalItem(action));
            }
            catch (Exception e)
            {
                _dialogService.ShowError(e.Message);
            }
        }
    }
}
