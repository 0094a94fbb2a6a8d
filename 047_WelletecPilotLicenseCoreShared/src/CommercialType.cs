/*
 * Lists the commercial categories a licence can fall under, including temporary and trial.
 */
namespace Welletec.Pilot.LicenseCoreShared
{
    public enum CommercialType
    {
        Commercial,
        CommercialTemporary,
        NonCommercial,
        NonCommercialTemporary,
        Trial
    }
}
