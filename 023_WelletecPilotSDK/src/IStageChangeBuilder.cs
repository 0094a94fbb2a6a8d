/*
 * Changes a stage's order through a chainable setter and exposes the resulting IStageObject.
 */
namespace Welletec.Pilot.SDK
{
    public interface IStageChangeBuilder
    {
        IStageChangeBuilder SetStageOrder(int order);
        IStageObject StageObject { get; }
    }
}
