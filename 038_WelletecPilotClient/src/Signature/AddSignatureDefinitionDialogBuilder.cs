/*
 * Refreshes the selected document objects from the repository, checks them on the dispatcher
 * thread, and then asks the user which organisation units should sign them. The instance
 * ShowDialog rebuilds the shared list first, so the static ShowDialog works on current repository
 * data rather than on the wrappers passed in at construction. If any object fails the recycle-bin
 * or synchronisation check, or the picker is cancelled or returns no units, nothing is requested.
 * Otherwise one PositionSigner is built per chosen unit, and the signature requests are handed to
 * the document signer for all the selected objects together.
 */
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.AutomationScripts;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Common;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.XpsRender.Signatures;

namespace Welletec.Pilot.Client.Signature
{
    public class AddSignatureDefinitionDialogBuilder : ISignatureDefinitionDlgPicker
    {
        /// <summary>
        /// This is the caller's own list, not a copy, so UpdateCacheObj replaces the caller's items
        /// too.
        /// </summary>
        private readonly List<IXpsDocumentObject> _selectedObjects;
        private readonly IContextWrapper _context;
        private readonly IOrganisationUnitDialogPicker _unitPicker;
        private readonly IDocumentSigner _documentSigner;
        private readonly IContextThreadDispatcher _dispatcher;

        public AddSignatureDefinitionDialogBuilder(List<IXpsDocumentObject> selectedObjects, IContextWrapper context, IOrganisationUnitDialogPicker unitPicker, IDocumentSigner documentSigner, IContextThreadDispatcher dispatcher)
        {
            _selectedObjects = selectedObjects;
            _context = context;
            _unitPicker = unitPicker;
            _documentSigner = documentSigner;
            _dispatcher = dispatcher;
        }

        public void ShowDialog()
        {
            UpdateCacheObj();
            ShowDialog(_selectedObjects, _context, _unitPicker, _documentSigner, _dispatcher);
        }

        public void UpdateCacheObj()
        {
            // A snapshot is taken before Clear; without it, the loop below would iterate an
            // already emptied list and lose every object.
            var oldObjects = _selectedObjects.ToList();
            _selectedObjects.Clear();
            foreach (var oldOject in oldObjects)
            {
                _selectedObjects.Add(new XpsDocumentObject(_context.GetRepository().GetObject(oldOject.Id), true));
            }
        }

        public static void ShowDialog(IEnumerable<IXpsDocumentObject> selectedObjects, IContextWrapper context, IOrganisationUnitDialogPicker unitPicker, IDocumentSigner documentSigner, IContextThreadDispatcher dispatcher)
        {
            foreach (IXpsDocumentObject selectedObject in selectedObjects)
            {
                // Starts as Error, and the value read on the dispatcher thread overwrites it.
                var state = SynchronizationState.Error;

                var obj = selectedObject;
                dispatcher.Invoke(() => state = context.GetRepository().GetSynchronizationState(obj.Id));

                // This returns rather than continues, so a single deleted or unsynchronised object
                // with files cancels the whole dialog for every object.
                if ((selectedObject.IsInRecycleBin || state == SynchronizationState.Error) && selectedObject.Files != null)
                    return;
            }
            IEnumerable<KeyValuePair<int, string>> orgUnitsToAdd;
            var result = unitPicker.ShowSignatureRequestViewPickerDialog(context.GetRepository(), context.GetSettingsProvider(), out orgUnitsToAdd);
            // The result is compared with true, so both a cancelled picker and a null result leave
            // everything unchanged.
            if (result == true)
            {
                if (!orgUnitsToAdd.Any())
                    return;

                var signURequestPositions = new List<PositionSigner>(orgUnitsToAdd.Select(tmp => new PositionSigner(tmp.Key, tmp.Value)));

                // The returned task is not awaited, so ShowDialog returns before the requests are
                // added.
                documentSigner.AddSignatureRequestsAsync(
                    selectedObjects,
                    signURequestPositions,
                    null);
            }
        }
    }
}
