/*
 * Edits an existing smart folder. The constructor reads the folder's title, criteria and
 * search-context id from the object's attributes and loads them into the card. It then makes the
 * card read-only when the current user may not change the object. Save writes the card's title and
 * criteria back through a modifier, selects the object and closes the dialog.
 */
using System;
using System.Windows.Input;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.Client.Properties;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.Client.Search
{
    class SmartFolderEditDialogViewModel : SmartFolderDialogViewModel
    {
        private readonly IProjectionsRepository _repository;
        private readonly IObject _obj;
        private readonly DelegateCommand _saveCommand;
        private readonly ISelectionService _selectionService;

        public SmartFolderEditDialogViewModel(IObject obj,
            IContextWrapper context, IObjectSecurity objectSecurity, 
            IDialogService dialogService, ISelectionService selectionService) : base(context, dialogService)
        {    
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }

            _repository = context.GetRepository();

            _selectionService = selectionService;

            _obj = obj;

            // Created before Initialize, which raises IsValidChanged and so calls the overridden
            // InvalidateCommandsCanExecute on this command.
            _saveCommand = new DelegateCommand(Save, CanSave);

            var title = (string) obj.Attributes["SmartFolderTitle 3AE3FFC8-A776-4E61-87D0-FFD8B50CBBA8"];
            var searchCriteria = (string)obj.Attributes["SearchCriteria 52F6E73A-D736-49CD-8807-5AD955506A37"];
            // A context id equal to the root object means entire-database scope. Any other id
            // means current-folder scope.
            var searchContextObjectId = new Guid((string)obj.Attributes["SearchContextObjectId 257E6DB2-F3A3-4231-83D4-DB57C3FF059E"]);
            string creator = obj.Creator.DisplayName;
            // Uses the login when the creator has no display name.
            if (string.IsNullOrEmpty(creator))
                creator = obj.Creator.Login;

            SmartFolderCardViewModel.Initialize(title, searchCriteria, searchContextObjectId != DObject.RootId, creator, obj.Created);

            var person = _repository.CurrentPerson();
            var accessLevel = obj.CalcAccess(_repository);
            // Read-only when there is no current person, the user lacks Edit access, the object is
            // still unsynchronized (Local), or its source is in the recycle bin.
            bool isReadOnly = person == null || !accessLevel.HasFlag(AccessLevel.Edit) ||
                              obj.SynchronizationState == SynchronizationState.Local || obj.Source.IsInRecycleBin();

            SmartFolderCardViewModel.IsReadOnly = isReadOnly;
            // Changing IsReadOnly does not raise IsValidChanged, so the command state is refreshed
            // here directly.
            _saveCommand.RaiseCanExecuteChanged();

        }

        /// <summary>
        /// Adds the read-only check to the base dirty-and-valid rule.
        /// </summary>
        private bool CanSave()
        {
            return  SmartFolderCardViewModel.IsValid && SmartFolderCardViewModel.IsDirty && !SmartFolderCardViewModel.IsReadOnly;
        }

        public override string DisplayName
        {
            get { return Resources.SmartFolderDialogViewTitleEdit; }
        }

        public ICommand SaveCommand { get { return _saveCommand; } }

        private void Save()
        {
            try
            {
                // Checks dirty and valid again at run time. If either fails, the dialog closes as
                // not accepted without writing.
                if (!CanApplyChanges())
                {
                    CloseView(false);
                    return;
                }

                var searchCriteria = SmartFolderCardViewModel.SearchCriteria;
                // Puts the context token back if the user removed it, so the stored criteria
                // always carry a scope.
                if (!searchCriteria.Contains(SearchTokenAliases.ContextSearchAlias))
                {
                    searchCriteria = SmartFolderCardViewModel.AppendWithSearchContext(searchCriteria,
                        SmartFolderCardViewModel.IsContext);
                }

                var modifier = _repository.NewModifier();
                modifier
                    .EditObject(_obj.Id)                
                    .SetSmartFolderAttributes(SmartFolderCardViewModel.Title, searchCriteria, SmartFolderCardViewModel.IsContext ? _obj.Parent.Id : DObject.RootId);

                // The object is selected before the modifier is applied.
                _selectionService.SelectObject(_obj.Id);
                modifier.Apply();
             
                CloseView(true);
            }
            catch (Exception)
            {
                CloseView(false);
                throw;
            }
        }

        protected override void InvalidateCommandsCanExecute()
        {
            _saveCommand.RaiseCanExecuteChanged();
        }
    }
}
