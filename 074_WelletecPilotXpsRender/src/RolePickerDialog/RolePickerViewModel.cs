/*
 * View model for a dialog that lets the user pick one of the given roles and confirm the choice
 * through SubmitCommand.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Welletec.Pilot.Common;
using Welletec.Pilot.VisualElements.Tools;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.XpsRender.RolePickerDialog
{
    public class RolePickerViewModel : PropertyChangedBase
    {
        private readonly ICommand _submitCommand;

        public RolePickerViewModel(IEnumerable<Role> roles)
        {         
            Roles = roles;
            // Preselects the first role, or null when the sequence is empty.
            SelectedRole = Roles.FirstOrDefault();
            _submitCommand = new DelegateCommand(Submit);
        }

        public Role SelectedRole { get; set; }
        public IEnumerable<Role> Roles { get; set; }
        public ICommand SubmitCommand
        {
            get { return _submitCommand;}
        }

        private void Submit()
        {
            // Submit only closes the view with true; the chosen role stays in SelectedRole.
            CloseView(true);
        }
    }
}
