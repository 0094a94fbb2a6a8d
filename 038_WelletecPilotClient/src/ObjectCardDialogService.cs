/*
 * Adapts the general dialog service to the object-card dialog interface. Every member forwards
 * directly to the injected IDialogService, so the dialogs, their options and any checked items
 * come back unchanged. The only added logic is the user-details command, which maps a nullable
 * person id to the dialog call.
 */
using System.Collections.Generic;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses.Configuration.ElementBook;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Dialogs;
using Microsoft.Practices.Prism.Commands;
using Welletec.Pilot.Controls.Dialogs.DialogService;

namespace Welletec.Pilot.Client
{
    internal class ObjectCardDialogService : Welletec.Pilot.ClientCore.ObjectCard.DependenciesInterfaces.IObjectCardDialogService
    {
        private readonly IDialogService _dialogService;

        public ObjectCardDialogService(IDialogService dialogService)
        {
            _dialogService = dialogService;
        }

        public IContextThreadDispatcher UiThreadDispatcher => _dialogService.UiThreadDispatcher;

        public bool? ShowDialog(object content, DialogOptions options = null)
        {
            return _dialogService.ShowDialog(content, options);
        }

        public IEnumerable<int> ShowOrganisationUnitsPickerDialog(IProjectionsRepository repository, PositionDialogOption positionOptions)
        {
            return _dialogService.ShowOrganisationUnitsPickerDialog(repository, positionOptions);
        }

        public IList<IObject> ShowElementBookView(IProjectionsRepository repository,
            ElementBookDescription config, string serializationId, DialogOptions options)
        {
            return _dialogService.ShowElementBookView(repository, config, serializationId, options);
        }

        public bool? ShowReferenceBookView(IProjectionsRepository repository, DataClasses.ReferenceBookConfiguration config,
            string serializationId, DialogOptions options, out IList<IObject> checkedItems)
        {
            return _dialogService.ShowReferenceBookView(repository, config, serializationId, options, out checkedItems);
        }

        /// <summary>
        /// A new command is built on every get. -1 marks the absence of a person: CanExecute is
        /// false for null or -1, and Execute passes GetValueOrDefault(-1) to the dialog.
        /// </summary>
        public DelegateCommand<int?> ShowUserDetailsCommand =>
            new DelegateCommand<int?>(personId => _dialogService.ShowUserDetailsDialog(personId.GetValueOrDefault(-1)),
                personId => personId.HasValue && personId.Value != -1);
    }
}
