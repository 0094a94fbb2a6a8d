/*
 * Declares two callback signatures, one for validating a projected file item and one for a
 * repository object, each paired with a completion token.
 */
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VirtualFileSystem.ProjectItems;

namespace Welletec.Pilot.VirtualFileSystem.GroupOperations
{
    public delegate void ValidateFileDelegate(ProjectItem itemToValidate, IValidationCompleteToken validationCompleteToken);
    public delegate void ValidateObjectDelegate(IObject itemToValidate, IValidationCompleteToken validationCompleteToken);
}
