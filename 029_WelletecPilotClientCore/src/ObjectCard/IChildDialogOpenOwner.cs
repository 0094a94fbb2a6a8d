/*
 * Lets a child tell its owner whether its dialog is open.
 */
namespace Welletec.Pilot.ClientCore.ObjectCard
{
    public interface IChildDialogOpenOwner
    {
        void SetChildDialogOpen(bool isChildDialogOpen);
    }
}
