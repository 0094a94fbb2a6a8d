/*
 * Kinds of organisational-unit argument a search token can hold.
 */
namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens
{
    public enum OrgUnitArgumentTokenKind
    {
        None,
        Me,
        MyMainPosition,
        BelongsToDepartment
    }
}
