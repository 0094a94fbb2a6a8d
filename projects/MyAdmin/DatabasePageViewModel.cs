using System.Windows.Input;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.MyAdmin
{
    /// <summary>
    /// The page of an opened database: its name and its organisation structure; Back returns to
    /// the database list.
    /// </summary>
    class DatabasePageViewModel
    {
        public DatabasePageViewModel(IDatabaseContext databaseContext, OrgStructureViewModel orgStructure,
            INavigationService navigationService)
        {
            DatabaseContext = databaseContext;
            OrgStructure = orgStructure;
            GoBackCommand = new DelegateCommand(navigationService.BackToDatabaseList);
        }

        public IDatabaseContext DatabaseContext { get; }

        public string Name => DatabaseContext.Name;

        public OrgStructureViewModel OrgStructure { get; }

        public ICommand GoBackCommand { get; }
    }
}
