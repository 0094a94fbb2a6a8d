/*
 * Declares a command to uncheck a position, an Invalidate call and an IsNew flag.
 */
using System.Windows.Input;

namespace Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.PositionsSelector
{
    public interface ISelectedPositionsManager
    {
        ICommand UncheckPositionCommand { get; }
        void Invalidate();
        bool IsNew { get; }
    }
}
