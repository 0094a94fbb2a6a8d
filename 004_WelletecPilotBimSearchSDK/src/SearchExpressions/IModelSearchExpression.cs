using Welletec.Pilot.Bim.Search.SDK.Serialization;

namespace Welletec.Pilot.Bim.Search.SDK.SearchExpressions
{
    /// <summary>
    /// One search condition, as built by the property classes.
    /// </summary>
    public interface IModelSearchExpression
    {
        SearchSetExpressionState SearchSetExpressionState { get; }
    }
}
