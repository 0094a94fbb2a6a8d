/*
 * Abstract base for deleted-by arguments that adds only a protected parameterless constructor to
 * OrgUnitArgumentTokenBase.
 */
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens
{
    public abstract class DeletedByArgumentTokenBase : OrgUnitArgumentTokenBase
    {
        protected DeletedByArgumentTokenBase()
        {
        }
    }
}
