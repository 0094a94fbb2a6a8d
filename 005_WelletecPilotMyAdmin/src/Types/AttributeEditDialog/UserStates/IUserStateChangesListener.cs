/*
 * Pushes UserStateNodeViewModel items in through UpdateStates and reads the selected ones back
 * through GetSelectedStates.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.MyAdmin.Types.AttributeEditDialog.UserStates
{
    internal interface IUserStateChangesListener
    {
        void UpdateStates(IEnumerable<UserStateNodeViewModel> states);
        IEnumerable<UserStateNodeViewModel> GetSelectedStates();
    }
}
