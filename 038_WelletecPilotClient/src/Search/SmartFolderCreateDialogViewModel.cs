/*
 * Creates a new smart folder under the given parent through a repository modifier. It offers two
 * commands that differ only in whether the new object is made secret. Both commands are enabled
 * only while the card is both dirty and valid. After Apply the new object is selected and the
 * dialog closes.
 */
using System;
using System.Windows.Input;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.Client.Properties;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.Client.Search
{
    class SmartFolderCreateDialogViewModel : SmartFolderDialogViewModel
    {
        private readonly IObject _parent;
        private readonly IProjectionsRepository _repository;
        private readonly ISelectionService _selectionService;
        private readonly DelegateCommand _createCommand;
        private readonly DelegateCommand _createAsSecretCommand;

        public override string DisplayName
        {
            get { return Resources.SmartFolderDialogViewTitleCreate; }
        }

        public SmartFolderCreateDialogViewModel(Guid parentObjectId, IContextWrapper context,
            ISelectionService selectionService, IDialogService dialogService) : base(context, dialogService)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            if (selectionService == null)
            {
                throw new ArgumentNullException(nameof(selectionService));
            }

            _repository = context.GetRepository();

            _selectionService = selectionService;

            _parent = _repository.GetObject(parentObjectId);

            // The commands must exist before Initialize, which raises IsValidChanged and so calls
            // InvalidateCommandsCanExecute on them.
            _createCommand = new DelegateCommand(() => Create(false), CanApplyChanges);
            _createAsSecretCommand = new DelegateCommand(() => Create(true), CanApplyChanges);

            // Starts with no title and empty criteria, which get the entire-database token. With
            // no title the card is invalid, so both commands stay disabled.
            SmartFolderCardViewModel.Initialize(null, string.Empty, false, null, DateTime.MinValue);
        }

        public ICommand CreateCommand { get { return _createCommand; } }

        public ICommand CreateAsSecretCommand { get { return _createAsSecretCommand; } }

        /// <summary>
        /// A parent that is already secret gets no separate secret option.
        /// </summary>
        public bool CanCreateSecret => !_parent.SecretInfo.IsSecret;

        private void Create(bool secret)
        {
            try
            {
                // Looks up the object type by its fixed id.
                var nType = _repository.GetType(1);
                var id = Guid.NewGuid();

                var modifier = _repository.NewModifier();
                // The search context object is the parent when the card is in current-folder
                // scope, otherwise the root object.
                var builder = modifier.CreateObject(id, _parent.Id, nType.Id)
                    .SetSmartFolderAttributes(SmartFolderCardViewModel.Title, SmartFolderCardViewModel.SearchCriteria,
                        SmartFolderCardViewModel.IsContext ? _parent.Id : DObject.RootId);

                if (secret)    
                    builder.MakeSelfSecret();

                modifier.Apply();

                _selectionService.SelectObject(id);

                CloseView(true);
            }
            catch (Exception)
            {
                CloseView(false);
                throw;
            }
        }

        /// <summary>
        /// Refreshes both commands whenever card validity changes.
        /// </summary>
        protected override void InvalidateCommandsCanExecute()
        {
            _createCommand.RaiseCanExecuteChanged();
            _createAsSecretCommand.RaiseCanExecuteChanged();
        }
    }
}
