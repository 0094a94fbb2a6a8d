using System;

namespace Welletec.Pilot.VisualElements.XceedDateTimeControls
{
    /// <summary>
    /// The arguments of InputValidationErrorEventHandler (IValidateInput.InputValidationError):
    /// raised when an input fails its validation.
    /// </summary>
    public class InputValidationErrorEventArgs : EventArgs
    {
    }
}
