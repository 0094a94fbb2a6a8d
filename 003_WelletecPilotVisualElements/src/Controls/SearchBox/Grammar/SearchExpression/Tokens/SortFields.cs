namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.SearchExpression.Tokens
{
    /// <summary>
    /// Value type used to compare values of a sort field.
    /// </summary>
    public enum SortFieldType
    {
        Integer, Double, DateTime, String, Decimal, UserState, OrgUnit, Boolean,
        // Named by the desktop client (038).
        File
    }

    /// <summary>
    /// Where the sorted value comes from.
    /// </summary>
    public enum SortFieldSource
    {
        DateCreated, DateModified, DateDeleted, Attribute,
        // Named by the desktop client (038).
        ObjectStateLifeTime
    }
}
