/*
 * Builds task search requests from a parsed search expression, and rewrites the sort clause of an
 * expression. GetSearchRequest puts type, id, attribute, user-state and phrase conditions into one
 * main query. It can also limit results to tasks whose org-unit attributes hold one of the current
 * person's positions. Executor conditions are kept apart as separate query strings.
 * ReplaceSortCriteria removes an existing sort span, appends a clause built from a grid sort state
 * in invariant aliases, and parses the result back into a localized expression.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.ClientCore.Search;
using Welletec.Pilot.ClientCore.Search.Fields;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Search;
using Welletec.Pilot.Core.Search.Sorting;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Client.Controls.Search;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.Theme.Controls.SearchBox.PresetItems;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.NextTasksSearchExpression.Tokens;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.SearchExpression.Tokens;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.TasksSearchExpression;
using ISearchTerm = Welletec.Pilot.SDK.ISearchTerm;

namespace Welletec.Pilot.Client.TasksNext.Search
{
    public class NextTaskSearchExpressionContext : SearchExpressionContextBase
    {
        public override ISearchExpressionFactory SearchExpressionFactory { get; } =
            new NextTasksSearchExpressionFactory();

        private InvariantCultureNextTaskSearchExpressionContext _invariantCultureNextTaskSearchExpressionContext;

        public NextTaskSearchExpressionContext(IContextWrapper context, IDialogService dialogService)
            : base(context, dialogService)
        {
        }

        protected override string TypesFilter => "tasks";

        /// <summary>
        /// The invariant-culture context is created on first access and reused by later calls.
        /// </summary>
        public override ISearchExpressionContext InvariantCultureContext =>
            _invariantCultureNextTaskSearchExpressionContext ?? (_invariantCultureNextTaskSearchExpressionContext =
                new InvariantCultureNextTaskSearchExpressionContext(_context, _dialogService));

        public SearchRequest GetSearchRequest(ISearchExpression expression, bool isPersonalFiltration = true)
        {
            var mainQueryBuilder = QueryBuilderFactory.CreateEmptyQueryBuilder();
            var executorsQueryBuilders = new List<IQueryBuilder>();

            var person = _context.GetRepository().CurrentPerson();
            var orgUnits = person.Positions.ToArray();

            // The ids of the task types named in the expression become a required any-of clause,
            // so only tasks of those types can match.
            var searchTypes = GetTypesFromExpression<NextTaskTypeArgumentToken>(expression, out bool orAllTypes).ToArray();
            var seachTypeIdList = searchTypes.Select(x => x.Id).ToArray();

            mainQueryBuilder.Must(ObjectFields.TypeId.BeAnyOf(seachTypeIdList));

            AddIdSearch(expression, mainQueryBuilder);
            // Attribute conditions go partly into the main query and partly into
            // executorsQueryBuilders, each of which is later built into its own query string.
            AddAttributesSearch(expression, mainQueryBuilder, executorsQueryBuilders);
            AddUserStatesSearch(mainQueryBuilder, expression);

            var mySearchTokens = expression.Tokens.OfType<NextTaskMySearchToken>().ToList();

            // Filtering by the person's positions applies to a non-admin with personal filtration
            // on, to a non-admin with it off only when the expression has a "my" token, and to an
            // admin only when a "my" token is present. For example, an admin with
            // isPersonalFiltration true and no "my" token gets no position filter.
            if (!person.IsAdmin & isPersonalFiltration
                || !person.IsAdmin && !isPersonalFiltration && mySearchTokens.Any()
                || person.IsAdmin && mySearchTokens.Any())
            {
                var mySearchToken = mySearchTokens.FirstOrDefault();
                // The occurrence comes from the first "my" token. When filtering applies without
                // such a token, the default TermOccur is used.
                var occur = mySearchToken?.Context?.GetTermOccur() ?? default;

                var terms = new List<ISearchTerm>();
                // A set, so an org-unit attribute name shared by several task types produces only
                // one term.
                var executorAttributes = new HashSet<string>();
                foreach (var type in searchTypes)
                {
                    executorAttributes.UnionWith(type.Attributes.Where(x => x.Type == MAttrType.OrgUnit)
                        .Select(x => x.Name));
                }

                foreach (var attribute in executorAttributes)
                {
                    var orgUnitField = AttributeFields.OrgUnit(attribute);
                    terms.Add(orgUnitField.BeAnyOf(orgUnits));
                }

                // The terms are combined as any-of: a task matches if any of its org-unit
                // attributes contains any of the person's positions.
                mainQueryBuilder.AddAnyOf(terms.ToArray(), occur);
            }

            AddSearchPhrasesSearch(expression, mainQueryBuilder, null);

            // Item1 of each built executor query is its query string, and these travel separately
            // from the main query.
            var searchString = executorsQueryBuilders.Select(x => x.Build().Item1).ToList();
            var query = mainQueryBuilder.Build();

            return new SearchRequest(query.Item1,
                null,
                searchString,
                query.Item2,
                false,
                GetSortCriteria(expression));
        }

        public ISearchExpression ReplaceSortCriteria(ISearchExpression expression, SortStateS sortState)
        {
            var sort = GetInvariantSortClause(sortState);
            // Null is returned to the caller when no sort clause can be built from the sort state.
            if (sort == null) return null;

            var tokenContexts = expression.Tokens.ToList();
            // The removal runs from the first SortByToken through its SortByEndToken inclusive.
            // For tokens [a, SortBy, x, y, SortByEnd, b] the indices are 1 and 4, so 4 tokens are
            // removed and [a, b] remains. With no end token, everything from SortBy to the end is
            // removed.
            var sortByIndex = tokenContexts.FindIndex(x => x is SortByToken);
            if (sortByIndex >= 0)
            {
                var sortByEndIndex = tokenContexts.FindIndex(sortByIndex, x => x is SortByEndToken);
                tokenContexts.RemoveRange(sortByIndex, (sortByEndIndex < 0 ? tokenContexts.Count : sortByEndIndex + 1) - sortByIndex);
            }

            // The trailing whitespace is trimmed so that a single space joins the remaining text
            // to the sort clause. An empty remainder yields the sort clause alone.
            var expressionWithoutSort = ToInvariantExpressionString(tokenContexts).TrimEnd();
            var invariantExpressionString = string.IsNullOrEmpty(expressionWithoutSort)
                ? sort
                : expressionWithoutSort + ' ' + sort;

            return ToLocalizedExpression(invariantExpressionString, SearchExpressionFactory);
        }

        /// <summary>
        /// Produces "&lt;sort-by alias&gt; &lt;field&gt; &lt;direction&gt;&lt;end alias&gt;" with
        /// no space before the end alias, or null when the property maps to no known attribute.
        /// </summary>
        private string GetInvariantSortClause(SortStateS sortState)
        {
            string field;
            string direction;

            // The created date has its own token. Any other property name is mapped back from its
            // Lucene field name to an attribute name.
            if (sortState.PropertyName == "DObject.Created")
            {
                field = new NextTaskSortByCreatedDateToken().SerializationAlias;
            }
            else
            {
                var mapper = new LucineFieldNameMapper();
                var attributeName = mapper.FromLuceneFieldName(sortState.PropertyName);

                // An attribute must match both the name and the Lucene type prefix, so same-named
                // attributes of different types are not confused. The first match across the task
                // root child types supplies the title written into the clause.
                var attribute = GetSearchBrowsableTypes()
                    .SelectMany(x => x.Attributes)
                    .FirstOrDefault(x => x.Name == attributeName &&
                                         mapper.GetLucenePrefixFromType(x.Type) ==
                                         mapper.GetLuceneAttributeTypePrefix(sortState.PropertyName));
                if (attribute == null) return null;

                field = $"{new NextTaskSortByAttributeToken().SerializationAlias} {attribute.Title}";
            }

            // Any direction other than Ascending produces the descending alias.
            direction = sortState.SortDirection == System.ComponentModel.ListSortDirection.Ascending
                ? new NextTaskSortAscendingToken().SerializationAlias
                : new NextTaskSortDescendingToken().SerializationAlias;

            return $"{new NextTaskSortByToken().SerializationAlias} {field} {direction}{new NextTaskSortByEndToken().SerializationAlias}";
        }

        public override IEnumerable<IPresetItem> GetPresetItems(IToken target)
        {
            // Document-state arguments offer the user-state presets, and all other tokens fall
            // back to the base presets.
            if (target is DocumentStateArgumentToken)
            {
                return GetUserStatePresetItems();
            }

            return base.GetPresetItems(target);
        }

        protected override void AddIsSetSearch(IQueryBuilder queryBuilder, string attributeName, IField field, TermOccur termOccur)
        {
            // "deadlineDate is set" is searched as a date range from DateTime.MinValue to one day
            // before DateTime.MaxValue, instead of using the base is-set handling.
            if (attributeName == "deadlineDate")
            {
                queryBuilder.Add(AttributeFields.DateTime(attributeName).BeInRange(DateTime.MinValue, DateTime.MaxValue.AddDays(-1)), termOccur);
                return;
            }

            base.AddIsSetSearch(queryBuilder, attributeName, field, termOccur);
        }

        protected override IReadOnlyCollection<INType> GetSearchBrowsableTypes()
        {
            return _context.TaskTypesService.TaskRootChildTypes.ToList();
        }
    }

    /// <summary>
    /// Differs from its base only in reporting IsInvariantCulture as true.
    /// </summary>
    public class InvariantCultureNextTaskSearchExpressionContext : NextTaskSearchExpressionContext
    {
        public InvariantCultureNextTaskSearchExpressionContext(IContextWrapper context, IDialogService dialogService) : base(context, dialogService)
        {
        }

        public override bool IsInvariantCulture => true;
    }
}
