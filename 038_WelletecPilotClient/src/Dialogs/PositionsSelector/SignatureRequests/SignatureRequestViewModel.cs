/*
 * Chooses positions for a signature request. Each selected position is kept as a
 * SignatureRoleModel in an observable collection that the base class reaches through
 * GetSelectedPositions and changes through the add and remove overrides. A SignatureRoleModel
 * pairs a position with a role string, which starts out null.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Collections;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.PositionsSelector;
using Welletec.Pilot.Common;
using Welletec.Pilot.ProjectionsRepository;


namespace Welletec.Pilot.Client.Dialogs.PositionsSelector.SignatureRequests
{
    public class SignatureRequestViewModel : PositionsSelectorViewModelBase
    {
        private readonly ObservableCollection<SignatureRoleModel> _signatureRoles;

        public IEnumerable<Role> Roles { get; set; }

        public SignatureRequestViewModel(IProjectionsRepository repository) : base(repository)
        {
            _signatureRoles = new ObservableCollection<SignatureRoleModel>();
        }

        public string SelectorDialogHint => Properties.Resources.SetUserRoleHelpText;

        protected override IList GetSelectedPositions()
        {
            return _signatureRoles;
        }

        public IEnumerable<SignatureRoleModel> SignatureRoles
        {
            get { return _signatureRoles; }
        }

        protected override void AddSelectedPosition(int positionId, DateTime? deadline)
        {
            // There is no duplicate check, so adding the same id twice gives two entries, each
            // created with a null role and this view model as its manager.
            var role = new SignatureRoleModel(positionId, _repository, this, null);
            _signatureRoles.Add(role);
        }

        protected override void RemoveSelectedPosition(int positionId)
        {
            var existing = _signatureRoles.FirstOrDefault(x => x.PositionId == positionId);
            // Only the first entry with the id is removed. When none matches, FirstOrDefault
            // yields null and Remove leaves the collection unchanged.
            _signatureRoles.Remove(existing);
        }
    }

    public class SignatureRoleModel : SelectedPositionViewModelBase
    {
        public SignatureRoleModel(
            int positionId,
            IProjectionsRepository repository,
            ISelectedPositionsManager selectedPositionManager,
            string selectedRole) 
            : base(positionId, repository, selectedPositionManager)
        {
            // The role is only stored here; it can be changed later through the public setter.
            SelectedRole = selectedRole;
        }

        public string SelectedRole { get; set; }
    }
}
