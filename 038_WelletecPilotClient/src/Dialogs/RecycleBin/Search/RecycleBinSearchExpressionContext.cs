/*
 * Limits search to objects in the recycle bin. It fixes the default object state to InRecycleBin
 * and offers only the File and Project_folder types. After a whitespace or must-not token, it
 * narrows the next-token suggestions to an allowed set. The type filter goes only to the
 * attributes query.
 */
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Client.Controls.Search;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.Common.Search;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.SearchExpression.Tokens;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;
using Welletec.Pilot.ClientCore.Search;

namespace Welletec.Pilot.Client.Dialogs.RecycleBin.Search
{
    internal class RecycleBinSearchExpressionContext : SearchExpressionContext
    {
        public RecycleBinSearchExpressionContext(IContextWrapper context, IDialogService dialogService) : base(context, dialogService)
        {
        }

        protected override ObjectState[] DefaultObjectStates => new[] { ObjectState.InRecycleBin };

        /// <summary>
        /// Both types are looked up by name on every call.
        /// </summary>
        protected override IReadOnlyCollection<INType> GetSearchBrowsableTypes()
        {
            return new List<INType>
            {
                _repository.GetType("File"),
                _repository.GetType("Project_folder")
            };
        }

        public override IList<IToken> ValidateNextTokens(ISearchExpression expression, IToken token, IList<IToken> nextTokens)
        {
            // Filtering applies only after a whitespace or must-not token, and the type comparison
            // is exact, so subclasses of those tokens are not matched. Other positions keep the
            // base suggestions as they are.
            if (token.GetType() == typeof(WhitespaceToken) || token.GetType() == typeof(MustNotToken))
            {
                return nextTokens.Where(IsValidTokenForRecycleBin).ToList();
            }

            return nextTokens;
        }

        /// <summary>
        /// The base files query builder is not used. A null attributes builder is skipped, and then
        /// no type filter is added.
        /// </summary>
        protected override void AddTypesQuery(ISearchExpression expression, IQueryBuilder attributesQueryBuilder, IQueryBuilder filesQueryBuilder)
        {
            var types = GetTypesFromExpression<TypeArgumentToken>(expression, out _)
                .ToList();
            
            var typesIds = types.Select(x => x.Id).ToArray();
            attributesQueryBuilder?.Must(ObjectFields.TypeId.BeAnyOf(typesIds));
        }

        /// <summary>
        /// The allowed set covers phrases, type, author, changed-by and deleted-by, the created,
        /// changed and deleted keywords, level and sort. Each match is an exact type comparison.
        /// </summary>
        private bool IsValidTokenForRecycleBin(IToken token)
        {
            var type = token.GetType();
            
            return type == typeof(WhitespaceToken) ||
                   type == typeof(MustNotToken) ||
                   type == typeof(SearchPhraseToken) ||
                   type == typeof(StartQuotedSearchPhraseToken) ||
                   type == typeof(TypeToken) ||
                   type == typeof(AuthorToken) ||
                   type == typeof(ChangedByToken) ||
                   type == typeof(DeletedByToken) ||
                   type == typeof(CreatedKeywordToken) ||
                   type == typeof(ChangedKeywordToken) ||
                   type == typeof(DeletedKeywordToken) ||
                   type == typeof(LevelToken) ||
                   type == typeof(SortByToken);
        }
    }
}
