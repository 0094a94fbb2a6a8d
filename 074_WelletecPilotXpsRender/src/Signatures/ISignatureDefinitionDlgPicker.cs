/*
 * Contract with a single ShowDialog call that returns nothing to the caller.
 */
namespace Welletec.Pilot.XpsRender.Signatures
{
    public interface ISignatureDefinitionDlgPicker
    {
        void ShowDialog();
    }
}
