/*
 * Validates a document given a validation-complete token and a flag for showing the request-type
 * dialog.
 */
using Welletec.Pilot.VirtualFileSystem.GroupOperations;

namespace Welletec.Pilot.Client.Automation
{
    internal interface IDocumentValidator
    {
        void ValidateDocument(IDocumentObject document, IValidationCompleteToken validationCompleteToken, bool withShowSelectRequestTypeDialog);
    }
}
