using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Microsoft.Practices.Prism.Commands;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.MyAdmin.AttributeEditDialog;
using Welletec.Pilot.MyAdmin.Automation;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.MyAdmin
{
    /// <summary>
    /// The page of an opened database: its name, its organisation structure, its types (a new
    /// attribute added to the selected one through 005's AttributeCreateViewModel) and its
    /// automation scripts; Back returns to the database list.
    /// </summary>
    class DatabasePageViewModel : PropertyChangedBase
    {
        private readonly IDialogService _dialogService;
        private readonly DelegateCommand _addAttributeCommand;
        private List<MType> _types;
        private MType _selectedType;

        public DatabasePageViewModel(IDatabaseContext databaseContext, OrgStructureViewModel orgStructure,
            INavigationService navigationService, IDialogService dialogService)
        {
            DatabaseContext = databaseContext;
            OrgStructure = orgStructure;
            GoBackCommand = new DelegateCommand(navigationService.BackToDatabaseList);
            Automation = new AutomationListViewModel(dialogService, new AutomationModifier(databaseContext));
            _dialogService = dialogService;
            _addAttributeCommand = new DelegateCommand(AddAttribute, () => SelectedType != null);
            LoadTypes();
        }

        public List<MType> Types
        {
            get { return _types; }
            private set
            {
                _types = value;
                NotifyOfPropertyChange(nameof(Types));
            }
        }

        public MType SelectedType
        {
            get { return _selectedType; }
            set
            {
                _selectedType = value;
                NotifyOfPropertyChange(nameof(SelectedType));
                _addAttributeCommand.RaiseCanExecuteChanged();
            }
        }

        public ICommand AddAttributeCommand => _addAttributeCommand;

        private void LoadTypes()
        {
            Types = DatabaseContext.GetMetadata().Types.Where(x => !x.IsDeleted).OrderBy(x => x.Title).ToList();
        }

        private void AddAttribute()
        {
            var type = SelectedType;
            var previous = type.Attributes.OrderBy(x => x.DisplaySortOrder).LastOrDefault();
            var viewModel = new AttributeCreateViewModel(DatabaseContext, _dialogService, type, previous?.GroupTitle);
            var window = new AttributeCreateWindow(viewModel, _dialogService) { Owner = Application.Current.MainWindow };
            window.ShowDialog();
            LoadTypes();
            SelectedType = Types.FirstOrDefault(x => x.Id == type.Id);
        }

        public IDatabaseContext DatabaseContext { get; }

        public string Name => DatabaseContext.Name;

        public OrgStructureViewModel OrgStructure { get; }

        public AutomationListViewModel Automation { get; }

        public ICommand GoBackCommand { get; }
    }
}
