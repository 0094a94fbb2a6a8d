/*
 * CommitInput returns a bool result, and InputValidationError carries error details to its
 * handlers.
 */
namespace Welletec.Pilot.VisualElements.XceedDateTimeControls
{
    public delegate void InputValidationErrorEventHandler( object sender, InputValidationErrorEventArgs e );

    public interface IValidateInput
    {
        event InputValidationErrorEventHandler InputValidationError;
        bool CommitInput();
    }
}
