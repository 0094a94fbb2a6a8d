/*
 * Shows object and org-unit pickers for reports and turns what the user chose into object ids or
 * org units. Each picker runs through Dispatcher.Invoke on the dialog service's dispatcher, which
 * blocks until the dialog closes. The result is captured inside the delegate and read afterwards.
 * Object picks are checked by CanAddDocument against the requested type names.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.Pilot.Properties;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.ReportCommon;
using Welletec.Pilot.VisualElements.Dialogs;

namespace Welletec.Pilot.Pilot.FastReports.Container
{
    class ReportDialogsService : IReportDialogsService
    {
        IClientDialogsService _dialogService;
        IModifierBackend _modifierBackend;
        public ReportDialogsService(IClientDialogsService dialogsService, IModifierBackend modifierBackend)
        {
            _dialogService = dialogsService;
            _modifierBackend = modifierBackend;
        }

        public IEnumerable<Guid> SelectObjects(string connectionId, ObjectSelectionParameters parameters)
        {
            // AllowMultiSelect from the parameters decides whether the explorer lets the user pick
            // more than one object.
            var dialogOptions = new DialogOptions(Resources.ChooseElement, VisualElements.Properties.Resources.OkString, parameters.AllowMultiSelect);
            IEnumerable<VisualElements.Controls.INodeViewModel> dialogResult = null;
            // Invoke is synchronous, so dialogResult has been assigned by the time the return
            // statement reads it.
            _dialogService.Dispatcher.Invoke(() =>
                                {
                                    dialogResult = _dialogService.ShowObjectsExplorerDialog(x => 
                                                                                            {                                                 
                                                                                                // The type list is rebuilt from the parameters on
                                                                                                // every validation call. A null TypeNames yields
                                                                                                // null, which CanAddDocument treats as no
                                                                                                // restriction.
                                                                                                var objectTypes = parameters.TypeNames?.ToList();
                                                                                                return CanAddDocument(objectTypes, x);  
                                                                                            }, string.Empty, dialogOptions);
                                });
            // Only object node view models contribute ids; other node kinds in the result are
            // dropped.
            return dialogResult.OfType<ClientCore.IObjectNodeViewModel>().Select(x => x.StorageItem.Id).ToList();            
        }

        public IEnumerable<INOrganisationUnit> SelectOrgUnits(string connectionId, OrgUnitSelectionParameters parameters)
        {
            IEnumerable<int> dialogResult = null;
            _dialogService.Dispatcher.Invoke(() =>
                                {
                                    dialogResult = 
                                        _dialogService.ShowPositionSelectorDialogWithOptions(new PositionDialogOption(string.Empty, Client.Properties.Resources.SelectString, parameters.AllowMultiSelect)
                                                                        {
                                                                            AllowChecking = true,
                                                                            ShowGroups = parameters.ShowGroups,
                                                                            AllowPositionsChecking = parameters.AllowPositionChecks,
                                                                            AllowDepartmentChecking = parameters.AllowDepartmentChecks,
                                                                            CheckedOrgUnits = parameters.SelectedIds
                                                                        });
                                });
            // Each checked org-unit id is resolved separately through the modifier backend, and
            // the list is materialised before it is returned.
            return dialogResult.Select(x => _modifierBackend.GetOrganisationUnit(x)).ToList();
        }

        /// <summary>
        /// Validator for the object explorer. It returns an already completed task holding whether
        /// the selection is allowed and, when it is not, the message to show.
        /// </summary>
        private Task<Tuple<bool, string>> CanAddDocument(IList<string> objectTypes, IEnumerable<IObject> selectedObjects)
        {
            // A null or empty type list allows every selection and produces no message.
            if (objectTypes == null || !objectTypes.Any())
            {
                return Task.FromResult(new Tuple<bool, string>(true, null));
            }
            // True when at least one selected object's type name is missing from the list. List
            // Contains compares strings case-sensitively. For allowed types a and b, the format
            // receives "\na\nb", so each allowed name appears on its own line.
            var any = selectedObjects.Any(obj => !objectTypes.Contains(obj.Type.Name));
            return Task.FromResult(new Tuple<bool, string>(!any,
                any ? string.Format(Client.Properties.Resources.SelectAllowedObjectWithTypeFormat, string.Concat(objectTypes.Select(t => "\n" + t))) : null));
        }
    }
}
