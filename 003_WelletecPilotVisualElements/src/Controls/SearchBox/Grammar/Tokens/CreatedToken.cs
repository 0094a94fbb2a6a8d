/*
 * Defines date keyword tokens for the search box grammar. The created and changed keywords share a
 * base that lists a date whitespace token as the only type allowed next. Each keyword pairs a
 * localized alias and hint with a fixed alias from SearchTokenAliases for serialization. A date
 * argument token lists end or comma tokens as what may follow it.
 */
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using LocalizationResources = Welletec.Pilot.VisualElements.Properties.Resources;
namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens
{
    using System.Collections.Generic;
    using Welletec.Pilot.Common;

    public abstract class DateTokenBase : KeywordToken
    {
        protected override List<System.Type> ValidNextTypes
        {
            get
            {
                // A new list is built on every read, so a caller that changes it does not affect
                // later reads.
                return new List<System.Type>
                {
                   typeof(DateWhitespaceToken)
                };
            }
        }
    }

    public class CreatedToken : DateTokenBase
    {
        public override string Alias
        {
            get
            {
                return LocalizationResources.CreatedTokenAlias;
            }
        }

        public override string Hint
        {
            get
            {
                return LocalizationResources.CreatedTokenAliasHint;
            }
        }

        public override string SerializationAlias
        {
            get
            {
                // This comes from SearchTokenAliases, not from the localized resources that Alias
                // and Hint use.
                return SearchTokenAliases.CreatedTokenAlias;
            }
        }
    }

    public class CnangedToken : DateTokenBase
    {
        public override string Alias
        {
            get
            {
                return LocalizationResources.ChangedTokenAlias;
            }
        }

        public override string Hint
        {
            get
            {
                return LocalizationResources.ChangedTokenAliasHint;
            }
        }

        public override string SerializationAlias
        {
            get
            {
                return SearchTokenAliases.ChangedTokenAlias;
            }
        }
    }

    public class DateMaxArgumentToken : ArgumentToken
    {
        protected override List<System.Type> ValidNextTypes
        {
            get
            {
                // Two types may follow here, compared with the single whitespace type after a date
                // keyword.
                return new List<System.Type>
                {
                    typeof(DateArgumentEndToken),
                    typeof(DateCommaToken)
                };
            }
        }
    }
}
