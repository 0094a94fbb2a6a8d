using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Converter
{
    /// <summary>
    /// The placeholder person that stands for owners and authors the PDM database does not know.
    /// </summary>
    internal interface IAnonymousPersonService
    {
        void SetRootDepartment(DOrganisationUnit rootOrganisationUnit);
        DPerson GetAnonymousPerson();
    }
}
