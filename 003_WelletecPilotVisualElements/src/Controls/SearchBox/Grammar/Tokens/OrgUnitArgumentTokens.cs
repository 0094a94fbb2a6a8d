/*
 * Concrete person argument tokens for the author, changed-by and deleted-by lists. Each
 * current-user variant sets Kind to Me and shows the current-user hint, while the plain variants
 * keep their base's Kind.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.VisualElements.Properties;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens
{
    public class AuthorArgumentToken : AuthorArgumentTokenBase
    {
    }

    public class AuthorMeArgumentToken : AuthorArgumentTokenBase
    {
        public override OrgUnitArgumentTokenKind Kind => OrgUnitArgumentTokenKind.Me;

        public override string Hint => Resources.CurrentUserTokenHint;
    }

    public class ChangedByArgumentToken : ChangedByArgumentTokenBase
    {
    }

    public class ChangedByMeArgumentToken : ChangedByArgumentTokenBase
    {
        public override OrgUnitArgumentTokenKind Kind => OrgUnitArgumentTokenKind.Me;

        public override string Hint => Resources.CurrentUserTokenHint;
    }

    public class DeletedByArgumentToken : DeletedByArgumentTokenBase
    {
        protected override List<Type> ValidNextTypes => new List<Type>
        {
            typeof(DeletedByEndArgumentToken),
            typeof(DeletedByCommaToken)
        };
    }

    /// <summary>
    /// Derives from the plain deleted-by token rather than its base, so it takes that token's
    /// end-or-comma successors.
    /// </summary>
    public class DeletedByMeArgumentToken : DeletedByArgumentToken
    {
        public override OrgUnitArgumentTokenKind Kind => OrgUnitArgumentTokenKind.Me;

        public override string Hint => Resources.CurrentUserTokenHint;
    }
}
