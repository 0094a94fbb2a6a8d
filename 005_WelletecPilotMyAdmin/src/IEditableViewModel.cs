/*
 * Contract for a view model with a settable EditMode and a read-only string for a name validation
 * error.
 */
namespace Welletec.Pilot.MyAdmin
{
    public interface IEditableViewModel
    {
        EditMode EditMode { get; set; }

        string EditNameValidationError { get; }
    }
}
