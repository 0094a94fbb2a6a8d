namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.SearchExpression.Tokens
{
    /// <summary>
    /// Value type used to compare values of a sort field.
    /// </summary>
    public enum SortFieldType
    {
        Integer, Double, DateTime, String, Decimal, UserState, OrgUnit, Boolean
    }

    /// <summary>
    /// Where the sorted value comes from.
    /// </summary>
    public enum SortFieldSource
    {
        DateCreated, DateModified, DateDeleted, Attribute
    }
}
