namespace Welletec.Pilot.Bim.Search.SDK.Serialization
{
    /// <summary>
    /// Type of a searched property value. The numbers are those PropertiesSelector gives the
    /// typed columns of the index (string 0, boolean 2, long 4, double 5, datetime 6, guid 7, an
    /// empty row 8); the aliases are the names other callers use for the same types.
    /// </summary>
    public enum PropertyDataType
    {
        String = 0,
        Boolean = 2,
        Long = 4,
        Double = 5,
        DateTime = 6,
        Guid = 7,
        Unknown = 8,

        Text = String,
        Bool = Boolean,
        Integer = Long,
        Real = Double,
        GUID = Guid
    }

    /// <summary>
    /// Comparison of a search expression; SearchSetsHelper lists the data types each one accepts.
    /// </summary>
    public enum SearchSetEqualityOperator
    {
        Unknown = 0,
        Equal,
        NotEqual,
        Defined,
        NotDefined,
        LessOrEqual,
        GreaterOrEqual,
        Greater,
        Less,
        Contains,
        NotContains,
        Wildcard,
        Regexp,
        Empty,
        NotEmpty
    }

    /// <summary>
    /// How the items of a group combine: And intersects their results, Or unites them.
    /// </summary>
    public enum SearchSetLogicalOperator
    {
        And = 0,
        Or = 1,

        AND = And,
        OR = Or
    }

    /// <summary>
    /// Kind of a search set item, written as its number in the item_type field.
    /// </summary>
    public enum SearchSetItemType
    {
        Expression = 0,
        Group = 1,
        SearchSetReference = 2,
        CollisionExpression = 3,

        LeafExpression = Expression
    }
}
