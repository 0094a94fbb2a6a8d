/*
 * Asynchronously processes a single change against an IChangesDetectorContext.
 */
namespace Welletec.Pilot.DataModifier
{
    using System.Threading.Tasks;
    using Welletec.Pilot.DataClasses;

    public interface IDependentChangesProcessor
    {
        Task ProcessAsync(INChange change, IChangesDetectorContext context);
    }
}
