using System.Windows.Input;
using Microsoft.Practices.Prism.Commands;
using Welletec.Pilot.MyAdmin.Automation;

namespace Welletec.Pilot.MyAdmin
{
    /// <summary>
    /// The page of an opened database: its name, its organisation structure and its automation
    /// scripts; Back returns to the database list.
    /// </summary>
    class DatabasePageViewModel
    {
        public DatabasePageViewModel(IDatabaseContext databaseContext, OrgStructureViewModel orgStructure,
            INavigationService navigationService, IDialogService dialogService)
        {
            DatabaseContext = databaseContext;
            OrgStructure = orgStructure;
            GoBackCommand = new DelegateCommand(navigationService.BackToDatabaseList);
            Automation = new AutomationListViewModel(dialogService, new AutomationModifier(databaseContext));
        }

        public IDatabaseContext DatabaseContext { get; }

        public string Name => DatabaseContext.Name;

        public OrgStructureViewModel OrgStructure { get; }

        public AutomationListViewModel Automation { get; }

        public ICommand GoBackCommand { get; }
    }
}
