/*
 * Generic import with a getter and an OnImportsSatisfied callback.
 */
namespace Welletec.Pilot.SDK
{
    public interface IImportConstraint<T>
    {
        T GetImport();
        void OnImportsSatisfied();
    }
}
