/*
 * Splits search conditions into small interfaces that a model property implements as its type
 * allows, with each method building one IModelSearchExpression for the expression builders. The in
 * modifier makes them contravariant, so for example an IEqualProperty<object> can be passed where
 * an IEqualProperty<string> is expected.
 */
using Welletec.Pilot.Bim.Search.SDK.SearchExpressions;

namespace Welletec.Pilot.Bim.Search.SDK.ModelProperties
{
    public interface INamedProperty
    {
        string CategoryName { get; }

        string Name { get; }
    }

    public interface IDefinedProperty
    {
        IModelSearchExpression Defined();

        IModelSearchExpression NotDefined();
    }

    public interface IEqualProperty<in T>
    {
        IModelSearchExpression EqualTo(T value);

        IModelSearchExpression NotEqualTo(T value);
    }

    public interface IContainsProperty<in T>
    {
        IModelSearchExpression Contains(T value);

        IModelSearchExpression NotContains(T value);
    }

    /// <summary>
    /// Both strict and inclusive bounds exist, so a closed range takes two expressions,
    /// GreaterThanOrEqual and LessThanOrEqual.
    /// </summary>
    public interface IRangeProperty<in T>
    {
        IModelSearchExpression GreaterThanOrEqual(T value);

        IModelSearchExpression LessThanOrEqual(T value);

        IModelSearchExpression GreaterThan(T value);

        IModelSearchExpression LessThan(T value);
    }

    public interface IWildcard
    {
        IModelSearchExpression Wildcard(string pattern);
    }

    public interface IRegexp
    {
        IModelSearchExpression Regexp(string regexpPattern);
    }

    public interface IEmptyProperty
    {
        IModelSearchExpression Empty();

        IModelSearchExpression NotEmpty();
    }
}
