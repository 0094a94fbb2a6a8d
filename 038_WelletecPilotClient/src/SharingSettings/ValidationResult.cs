/*
 * Outcome of a validation check; the private constructor leaves the two factories as the only way
 * to build one, so a valid result has no message and an invalid one carries the given message.
 */
namespace Welletec.Pilot.Client.SharingSettings
{
    internal class ValidationResult
    {
        private ValidationResult(bool isValid, string message = null)
        {
            IsValid = isValid;
            Message = message;
        }

        public static ValidationResult Valid()
        {
            return new ValidationResult(true);
        }

        public static ValidationResult Invalid(string message)
        {
            return new ValidationResult(false, message);
        }

        public bool IsValid { get; private set; }

        public string Message { get; private set; }
    }
}
