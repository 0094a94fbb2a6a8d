/*
 * Turns a parsed search-box expression into a remark search query and supplies autocomplete
 * suggestions for each kind of token. GetPresetItems picks suggestions by token type: remark
 * states, the current user, people (cached), relative dates, years, months, days, attribute names
 * and types. GetFilterWords builds one query builder from free-text phrases, a state restriction,
 * a type restriction and per-attribute terms added by AddAttributesSearch, and returns null when
 * the built query string is empty. Types come from a walk over the children of the
 * "bim_modelRemarksFolder" type. GetObjectsWithUniqueNames gives types and people unique display
 * keys, and type tokens are later resolved by those keys.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Welletec.Pilot.BimViewer.Data;
using Welletec.Pilot.BimViewer.Properties;
using Welletec.Pilot.BimViewer.Tools;
using Welletec.Pilot.BimViewer.Tools.Search;
using Welletec.Pilot.BimViewer.Viewer.Remarks.Search.Tokens;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Search;
using Welletec.Pilot.SDK.Search.Fields;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.Theme.Controls.SearchBox.PresetItems;
using Welletec.Pilot.ClientCore.Search;
using DatesRangeLimits = Welletec.Pilot.Client.Controls.Search.Tools.DatesRangeLimits;
using TypeKind = Welletec.Pilot.DataClasses.TypeKind;
using AttributeNameTokenBase = Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens.AttributeNameTokenBase;
using TypeArgumentToken = Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens.TypeArgumentToken;
using DateTextArgumentToken = Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens.DateTextArgumentToken;
using YearToken = Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens.YearToken;
using MonthToken = Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens.MonthToken;
using DayToken = Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens.DayToken;
using StringAttributeValueToken = Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens.StringAttributeValueToken;
using NumberAttributeValueToken = Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens.NumberAttributeValueToken;
using RangeToken = Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens.RangeToken;
using FloatNumberAttributeNameToken = Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens.FloatNumberAttributeNameToken;

namespace Welletec.Pilot.BimViewer.Viewer.Remarks.Search
{
    /// <summary>
    /// Search context for remarks; it holds the repository and search service and, after the first
    /// request for person suggestions, a cached list of them.
    /// </summary>
    class RemarksSearchExpressionContext : SearchExpressionContextBase, IRemarksSearchExpressionContext
    {
        /// <summary>
        /// Key looked up in each type's parsed ExcludeFromSearch configuration; a type whose list
        /// contains it is left out of GetSearchBrowsableTypes, and so out of type and attribute
        /// suggestions and type filtering. The field is public static and not readonly, so
        /// assigning it changes every instance.
        /// </summary>
        public static string HideFromSuggestionsKey = "bimModelAnnotations";
        private readonly IObjectsRepository _repository;
        private readonly ISearchService _searchService;

        /// <summary>
        /// Filled on the first call to GetOrgUnitAttributePresetItems and reused after that;
        /// nothing in this class clears it, so people added later are not suggested by this
        /// instance.
        /// </summary>
        private List<IPresetItem> _cachedPersons;

        /// <summary>
        /// Stores both dependencies without checks; every method that queries the repository or
        /// builds queries relies on them.
        /// </summary>
        public RemarksSearchExpressionContext(IObjectsRepository repository, ISearchService searchService)
        {
            _repository = repository;
            _searchService = searchService;
        }

        /// <summary>
        /// A new factory is created on each read of the property.
        /// </summary>
        public override ISearchExpressionFactory SearchExpressionFactory => new RemarksSearchExpressionFactory();

        /// <summary>
        /// Each read creates a new invariant-culture context sharing this instance's repository and
        /// search service, but not its cached person list.
        /// </summary>
        public override ISearchExpressionContext InvariantCultureContext => new InvariantCultureRemarksSearchExpressionContext(_repository, _searchService);

        /// <summary>
        /// Checks run top to bottom and the first match wins, so a token that fits several branches
        /// gets the earlier branch's items; any other token gets an empty sequence.
        /// </summary>
        public override IEnumerable<IPresetItem> GetPresetItems(IToken target)
        {
            if (target is RemarkStateArgumentToken ||
                target is UserStateAttributeValueToken)
            {
                // The state's Id becomes the value the token stores, and its Title is what the
                // user sees; the same ids are parsed back as Guids in GetFilterWords and
                // AddAttributesSearch.
                return _repository
                       .GetRemarksStates(false)
                       .Select(x => new PresetItem(
                                    x.Id.ToString(),
                                    x.Title));
            }
            else if (target is OrgUnitMeArgumentToken)
            {
                // One fixed item whose value "me" is resolved to the current person when the query
                // is built.
                return new List<IPresetItem> { new PresetItem("me", Resources.MeAlias, null, Resources.MeAlias) };
            }
            else if (target is OrgUnitAttributeValueToken)
            {
                return GetOrgUnitAttributePresetItems();
            }
            else if (target is DateTextArgumentToken)
            {
                // Eight relative periods; the chosen constant is turned into concrete dates by
                // DatesRangeLimits.GetRangeLimits in AddDateSearch.
                return new List<IPresetItem>
                       {
                           new PresetItem(DateTextArgumentToken.Today, Resources.DateTokenPresetToday),
                           new PresetItem(DateTextArgumentToken.Yesterday, Resources.DateTokenPresetYesterday),
                           new PresetItem(DateTextArgumentToken.ThisWeek, Resources.DateTokenPresetThisWeek),
                           new PresetItem(DateTextArgumentToken.LastWeek, Resources.DateTokenPresetLastWeek),
                           new PresetItem(DateTextArgumentToken.ThisMonth, Resources.DateTokenPresetThisMounth),
                           new PresetItem(DateTextArgumentToken.LastMonth, Resources.DateTokenPresetLastMounth),
                           new PresetItem(DateTextArgumentToken.ThisYear, Resources.DateTokenPresetThisYear),
                           new PresetItem(DateTextArgumentToken.LastYear, Resources.DateTokenPresetLastYear)
                       };
            }
            else if (target is YearToken yearToken)
            {
                // True while the user has typed nothing for the year.
                var isNotStarted = string.IsNullOrEmpty(yearToken.Value);
                var now = DateTime.Today.Year;
                // The current year comes first; it carries DateYearTokenHint only when nothing is
                // typed and the token is not a top subgroup, otherwise DateYearListTokenHint.
                var list = new List<IPresetItem> { new PresetItem(now.ToString(), now.ToString(), null, (isNotStarted && !yearToken.GetIsTopSubgroup() ? Resources.DateYearTokenHint : Resources.DateYearListTokenHint)) };
                // With nothing typed only the current year is offered, so the list stays short
                // until input starts.
                if (isNotStarted)
                {
                    return list;
                }

                // For current year Y this adds Y-1 down to Y-15, giving 16 items in all with the
                // current year.
                for (var i = 1; i < 16; i++)
                {
                    var y = (now - i).ToString();
                    list.Add(new PresetItem(y, y));
                }

                return list.AsEnumerable();
            }
            else if (target is MonthToken)
            {
                var list = new List<IPresetItem>();
                // m runs 0..11 and the "D2" format pads, so values are "01" to "12".
                for (var m = 0; m < 12; m++)
                {
                    var month = (m + 1).ToString("D2");
                    list.Add(new PresetItem(month, month));
                }

                return list;
            }
            else if (target is DayToken)
            {
                var list = new List<IPresetItem>();
                // Always "01" to "31", whatever month was chosen, so days such as "31" are offered
                // for short months too.
                for (var d = 0; d < 31; d++)
                {
                    var day = (d + 1).ToString("D2");
                    list.Add(new PresetItem(day, day));
                }

                return list;
            }
            else if (target is AttributeNameTokenBase tokenBase)
            {
                // Attribute names are filtered by the attribute kind of the token and by any types
                // already chosen; see GetValidAttributesList.
                return GetValidAttributesList(tokenBase);
            }
            else if (target is RemarkTypeArgumentToken)
            {
                // The unique display name is shown, while the type Id is the stored value; deleted
                // types stay listed but carry the DeletedType label and the deleted flag.
                return GetTypesWithUniqueDisplayNames()
                       .Select(x => new PresetItem(
                                   x.Value.Id.ToString(),
                                   x.Key,
                                   x.Value.IsDeleted ? Resources.DeletedType : null,
                                   null,
                                   true,
                                   x.Value.IsDeleted));
            }

            return Array.Empty<IPresetItem>();
        }

        /// <summary>
        /// The ??= style assignment means the list is built once per instance, even when it turns
        /// out empty. Items with a null or empty DisplayValue are dropped before caching.
        /// </summary>
        protected IEnumerable<IPresetItem> GetOrgUnitAttributePresetItems()
        {
            return _cachedPersons ?? (_cachedPersons = GetPersonsWithUniqueDisplayNames()
                .Select(x =>
                        (IPresetItem)new PresetItem(
                            x.Value.Id.ToString(),
                            x.Key,
                            null,
                            x.Value.IsDeleted ? "DELETED" : null,
                            true,
                            x.Value.IsDeleted)
                )
                .Where(x => !string.IsNullOrEmpty(x.DisplayValue))
                .ToList());
        }

        /// <summary>
        /// Live people come first, each group ordered by ActualName, because earlier entries win
        /// the bare display name in GetObjectsWithUniqueNames. A deleted person sharing a live
        /// person's display name therefore gets the login suffix, e.g. "Ann (a.smith)", while the
        /// live one stays "Ann".
        /// </summary>
        protected Dictionary<string, IPerson> GetPersonsWithUniqueDisplayNames()
        {
            var people = _repository.GetPeople();
            var undeleted = people
                            .Where(x => !x.IsDeleted)
                            .OrderBy(x => x.ActualName);
            var deleted = people.Where(x => x.IsDeleted)
                                .OrderBy(x => x.ActualName);
            var sortedPeople = undeleted.ToList();
            sortedPeople.AddRange(deleted);
            return GetObjectsWithUniqueNames(sortedPeople.Select(x => x), x => x.DisplayName, x => x.Login);
        }

        /// <summary>
        /// Every candidate next token is accepted unchanged.
        /// </summary>
        public override IList<IToken> ValidateNextTokens(ISearchExpression expression, IToken token, IList<IToken> nextTokens)
        {
            return nextTokens;
        }

        /// <summary>
        /// Returns a runner for all remarks matching the expression, or null when no term at all
        /// was added. The state filter and type filter are added with Must, so they restrict every
        /// other term.
        /// </summary>
        public IObjectQueryRunner GetFilterWords(ISearchExpression searchExpression)
        {
            // The single builder that receives the phrase, state, type and attribute terms.
            var attributesQueryBuilder = _searchService.GetEmptyQueryBuilder();
            // Passed to the attribute helpers, which map some attributes to other builders; only
            // attributesQueryBuilder is built and run here.
            var contextQueryBuilders = new List<IQueryBuilder>();
            // AddSearchPhrasesSearch reads expression.Tokens directly, so searchExpression must
            // not be null when this method is called.
            AddSearchPhrasesSearch(searchExpression, attributesQueryBuilder);

            var supportedTypes = GetSearchBrowsableTypes();
            // isFiltered becomes true when the expression holds any type token or any
            // attribute-name token.
            var filteredTypes = GetTypesFromExpression<RemarkTypeArgumentToken>(searchExpression, supportedTypes, out var isFiltered);

            // All known state ids; the selected ids are compared against this set.
            var states = _repository.GetRemarksStates(false).Select(x => x.Id);
            // A state token whose Id is not a Guid contributes Guid.Empty, which matches no known
            // state.
            var selectedStatesGuids = searchExpression
                                      ?.Tokens.OfType<RemarkStateArgumentToken>()
                                      .Select(x => Guid.TryParse(x.Id, out var v) ? v : Guid.Empty)
                                      .ToArray() ?? Array.Empty<Guid>();

            // The first state token's occur decides the mode for all of them. With Must the
            // selection is kept; otherwise it is inverted against the known states, so known {A,
            // B, C} with B excluded gives {A, C}. With no state tokens the result is empty.
            var filteredStates = selectedStatesGuids.Any()
                ? searchExpression?.Tokens.OfType<RemarkStateArgumentToken>().FirstOrDefault()?.Context.GetTermOccur() == TermOccur.Must
                    ? states.Intersect(selectedStatesGuids).ToArray()
                    : states.Except(selectedStatesGuids).ToArray()
                : Array.Empty<Guid>();

            // An empty result, such as Must with ids that match no known state, adds no state
            // term, so the results are then not narrowed by state.
            if (filteredStates.Any())
            {
                var stateField = AttributeFields.State("state");
                // AnyOf with Must: a remark must be in one of the listed states.
                attributesQueryBuilder.AddAnyOf(
                    filteredStates.Select(x => stateField.Be(x)).ToArray(),
                    TermOccur.Must);
            }

            // Types are restricted only when type or attribute-name tokens were present; otherwise
            // any remark type matches.
            if (isFiltered)
            {
                var typeFiled = ObjectFields.TypeId;
                attributesQueryBuilder.AddAnyOf(filteredTypes.Select(x => typeFiled.Be(x.Id)).ToArray(), TermOccur.Must);
            }

            AddAttributesSearch(searchExpression, attributesQueryBuilder, contextQueryBuilders);

            // Only the query text is needed to tell whether anything was added; the builder itself
            // is handed to the runner.
            var (fullQuery, _) = attributesQueryBuilder.Build();
            return string.IsNullOrEmpty(fullQuery) ? null : _searchService.GetObjectQueryRunner(attributesQueryBuilder);
        }

        /// <summary>
        /// Each phrase token becomes its own all-text term, carrying the occur of its token
        /// context; grouping by occur only supplies that occur per group.
        /// </summary>
        protected void AddSearchPhrasesSearch(
            ISearchExpression expression,
            IQueryBuilder attributesQueryBuilder)
        {
            // Unquoted words go through EscapeKeyword.
            foreach (var group in expression.Tokens.OfType<SearchPhraseToken>().GroupBy(x => x.Context.GetTermOccur()))
            {
                var tokensText = group.Select(x => SearchExpressionBase.EscapeKeyword(x.Value)).ToList();
                foreach (var tokenText in tokensText)
                {
                    attributesQueryBuilder?.Add(
                        ObjectFields.AllText.Be(tokenText),
                        group.Key);
                }
            }

            // Quoted phrases go through EscapeSearchPhrase, so their words are searched as a
            // phrase rather than as separate keywords.
            foreach (var group in expression.Tokens.OfType<QuotedSearchPhraseToken>().GroupBy(x => x.Context.GetTermOccur()))
            {
                var tokensText = group.Select(x => SearchExpressionBase.EscapeSearchPhrase(x.Value)).ToList();
                foreach (var tokenText in tokensText)
                {
                    attributesQueryBuilder?.Add(
                        ObjectFields.AllText.Be(tokenText),
                        group.Key);
                }
            }
        }

        public override bool IsInvariantCulture => false;

        /// <summary>
        /// Adds one term per attribute condition. GroupByAttributeAndOccur groups tokens by
        /// attribute name and occur, and each group's key carries the builder that receives the
        /// term. A null main builder makes the method add nothing.
        /// </summary>
        protected void AddAttributesSearch(
            ISearchExpression expression,
            IQueryBuilder attributesQueryBuilder,
            List<IQueryBuilder> contextQueryBuilders)
        {
            if (attributesQueryBuilder == null)
            {
                return;
            }

            // isset
            var isSetTokens = expression.Tokens.OfType<AttributeIsSetToken>().ToList();
            // Only the first token of each group is used, since repeated "is set" tokens for one
            // attribute and occur would produce the same Exists term.
            foreach (var kvp in isSetTokens.GroupByAttributeAndOccur(attributesQueryBuilder, contextQueryBuilders, _searchService))
            {
                var isSetToken = kvp.First();
                var attributeField = GetAttributeField(isSetToken, kvp.Key.AttributeName);
                kvp.Key.QueryBuilder.Add(attributeField, kvp.Key.Occur);
            }

            // строки
            foreach (var kvp in expression.Tokens.OfType<StringAttributeValueToken>().ToList().GroupByAttributeAndOccur(attributesQueryBuilder, contextQueryBuilders, _searchService))
            {
                var attributeName = kvp.Key.AttributeName;
                var field = AttributeFields.String(attributeName);
                // Each value is escaped according to whether it is quoted; see EscapeStringValue.
                // AnyOf means any listed value matches.
                var values = kvp.Select(token => EscapeStringValue(token.Value));
                kvp.Key.QueryBuilder.AddAnyOf(
                    values.Select(x => field.Be(x))
                          .ToArray(),
                    kvp.Key.Occur);
            }

            // организации/пользователи
            foreach (var kvp in expression.Tokens.OfType<OrgUnitAttributeValueToken>().ToList().GroupByAttributeAndOccur(attributesQueryBuilder, contextQueryBuilders, _searchService))
            {
                var field = AttributeFields.OrgUnit(kvp.Key.AttributeName);
                // "me" resolves to the current person and other tokens look up a person by their
                // Id, which Convert.ToInt32 must be able to parse. The term then matches the
                // positions those people hold, not the people themselves, with duplicate positions
                // removed.
                var ids = kvp.Select(token =>
                                         token is OrgUnitMeArgumentToken
                                             ? _repository.GetCurrentPerson()
                                             : _repository.GetPerson(Convert.ToInt32(token.Id)))
                             .SelectMany(x =>
                                             x.Positions)
                             .Select(x => x.Position)
                             .Distinct()
                             .ToArray();
                kvp.Key.QueryBuilder.Add(field.BeAnyOf(ids), kvp.Key.Occur);
            }

            // состояния
            foreach (var kvp in expression.Tokens.OfType<UserStateAttributeValueToken>().ToList().GroupByAttributeAndOccur(attributesQueryBuilder, contextQueryBuilders, _searchService))
            {
                // Stored state ids are matched with BeAnyOf after duplicates are removed.
                var field = AttributeFields.State(kvp.Key.AttributeName);
                // Guid.Parse throws on an id that is not a Guid. This term goes to
                // kvp.Key.QueryBuilder.
                kvp.Key.QueryBuilder.Add(field.BeAnyOf(kvp.Select(x => Guid.Parse(x.Id)).Distinct().ToArray()), kvp.Key.Occur);
            }

            // даты
            foreach (var dateAttributeNameToken in expression.Tokens.OfType<DateAttributeNameToken>())
            {
                // Date tokens are handled one attribute-name token at a time rather than through
                // GroupByAttributeAndOccur; the builder is mapped from the name token's Data.
                var dateQueryItem = QueryBuilderExtensions.MapQueryBuilder(
                    dateAttributeNameToken.Data,
                    attributesQueryBuilder,
                    contextQueryBuilders,
                    _searchService);
                var dateField = AttributeFields.DateTime(dateQueryItem.AttribName);
                // The filter keeps tokens whose group parent is a date attribute-name token and
                // whose attribute-name context matches this token's Data, so each date attribute
                // gathers only its own range tokens.
                AddDateSearch(
                    token => token.Context[TokenBase.GroupParentKey].Value is DateAttributeNameToken &&
                             token.Context["AttributeNameTokenBase"].Value as string == dateAttributeNameToken.Data,
                    datesRange => dateField.BeInRange(datesRange.FromUtc, datesRange.ToUtc),
                    expression,
                    dateQueryItem.QueryBuilder);
            }

            // таблицы спецификаций
            foreach (var kvp in expression.Tokens.OfType<ElementBookAttributeValueToken>().GroupByAttributeAndOccur(attributesQueryBuilder, contextQueryBuilders, _searchService))
            {
                var attributeName = kvp.Key.AttributeName;
                var field = AttributeFields.String(attributeName);
                // One token may list several values; "A1, B2" becomes "A1" and "B2". The values
                // are not passed through EscapeStringValue.
                var values =
                    kvp.Select(token => token.Value)
                       .SelectMany(v => v.Split(','))
                       .Select(x => x.Trim());
                kvp.Key.QueryBuilder.AddAnyOf(values.Select(x => field.Be(x)).ToArray(), kvp.Key.Occur);
            }

            // числа
            var numberTokens = expression.Tokens.OfType<NumberAttributeValueToken>().ToList();
            // Tokens with IsRangeTopKey unset or false are start values; tokens with it set to
            // true are the top ends of ranges.
            var from = numberTokens.Where(x => (bool?)x.Context[RangeToken.IsRangeTopKey].Value != true).ToList();
            var to = numberTokens.Where(x => (bool?)x.Context[RangeToken.IsRangeTopKey].Value == true).ToList();
            var ranges = new List<NumAttributeRange>();

            foreach (var f in from)
            {
                var queryBuilderFrom = QueryBuilderExtensions.MapQueryBuilder(
                    (string)f.Context["AttributeNameTokenBase"].Value,
                    attributesQueryBuilder,
                    contextQueryBuilders,
                    _searchService);
                // Parsed with the invariant culture, so the decimal separator is a dot whatever
                // the user's locale.
                var fromNum = double.Parse(f.Value, CultureInfo.InvariantCulture);
                // The float flag depends only on whether a FloatNumberAttributeNameToken value is
                // present in the token's context.
                var isFloatNum = f.Context["FloatNumberAttributeNameToken"].Value != null;
                // "Greater than" becomes [value, +infinity] and "less than" becomes [-infinity,
                // value].
                if (f.Context[TokenBase.GroupParentKey].Value is NumberAttributeGreaterToken)
                {
                    ranges.Add(new NumAttributeRange(
                                   queryBuilderFrom.AttribName,
                                   isFloatNum,
                                   fromNum,
                                   double.PositiveInfinity,
                                   f.Context,
                                   queryBuilderFrom.QueryBuilder));
                }
                else if (f.Context[TokenBase.GroupParentKey].Value is NumberAttributeLessToken)
                {
                    ranges.Add(new NumAttributeRange(
                                   queryBuilderFrom.AttribName,
                                   isFloatNum,
                                   double.NegativeInfinity,
                                   fromNum,
                                   f.Context,
                                   queryBuilderFrom.QueryBuilder));
                }
                else
                {
                    // Any other token is paired with the top token sharing its group parent
                    // (compared with ==); without one, To stays null and an exact match is
                    // searched.
                    var groupParent = f.Context[TokenBase.GroupParentKey].Value;
                    var t = to.FirstOrDefault(x => groupParent == x.Context[TokenBase.GroupParentKey].Value);
                    var toNum = t != null ? double.Parse(t.Value, CultureInfo.InvariantCulture) : (double?)null;
                    ranges.Add(new NumAttributeRange(
                                   queryBuilderFrom.AttribName,
                                   isFloatNum,
                                   fromNum,
                                   toNum,
                                   f.Context,
                                   queryBuilderFrom.QueryBuilder));
                }
            }

            // Each collected range becomes one term in the builder mapped for its attribute, with
            // the occur of its start token.
            foreach (var range in ranges)
            {
                var doubleField = AttributeFields.Double(range.AttrName);
                var integerField = AttributeFields.Integer(range.AttrName);
                var fromVal = range.From;
                // Integer attributes use the floor of the bound, so 2.7 becomes 2; -infinity
                // becomes long.MinValue. A finite value outside the long range makes
                // Convert.ToInt64 throw.
                var fromIntVal = double.IsNegativeInfinity(fromVal)
                    ? long.MinValue
                    : Convert.ToInt64(Math.Floor(fromVal));
                // No top end means an equality search, e.g. 5 on an integer attribute becomes
                // integer equals 5.
                if (!range.To.HasValue)
                {
                    var searchTerm = range.IsFloat
                        ? doubleField.Be(fromVal)
                        : integerField.Be(fromIntVal);
                    range.QueryBuilder.Add(searchTerm, range.Context.GetTermOccur());
                }
                else
                {
                    var toVal = range.To.Value;
                    // +infinity becomes long.MaxValue, so "greater than 5" on an integer attribute
                    // becomes the range 5 to long.MaxValue; a finite top end is floored too, so
                    // 7.9 becomes 7.
                    var toIntVal = double.IsPositiveInfinity(toVal)
                        ? long.MaxValue
                        : Convert.ToInt64(Math.Floor(toVal));
                    var searchTerm = range.IsFloat
                        ? doubleField.BeInRange(fromVal, toVal)
                        : integerField.BeInRange(fromIntVal, toIntVal);
                    range.QueryBuilder.Add(searchTerm, range.Context.GetTermOccur());
                }
            }

            // "Yes" tokens add field equals true per attribute and occur; "no" tokens below add
            // field equals false.
            foreach (var kvp in expression.Tokens.OfType<BooleanAttributeValueYesToken>().ToList().GroupByAttributeAndOccur(attributesQueryBuilder, contextQueryBuilders, _searchService))
            {
                var field = AttributeFields.Bool(kvp.Key.AttributeName);
                kvp.Key.QueryBuilder.Add(field.Be(true), kvp.Key.Occur);
            }

            foreach (var kvp in expression.Tokens.OfType<BooleanAttributeValueNoToken>().ToList().GroupByAttributeAndOccur(attributesQueryBuilder, contextQueryBuilders, _searchService))
            {
                var field = AttributeFields.Bool(kvp.Key.AttributeName);
                kvp.Key.QueryBuilder.Add(field.Be(false), kvp.Key.Occur);
            }
        }

        /// <summary>
        /// Collects the date ranges of the tokens chosen by tokenFilter and adds them as one AnyOf
        /// term, so a record matches if any range matches. Each range is turned into a term by
        /// toObjectSearchTerm.
        /// </summary>
        protected void AddDateSearch(
            Func<TokenBase, bool> tokenFilter,
            Func<DatesRangeLimits, ISearchTerm> toObjectSearchTerm,
            ISearchExpression expression,
            IQueryBuilder attributesQueryBuilder)
        {
            var tokens = expression.Tokens
                                   .OfType<TokenBase>()
                                   .Where(x => tokenFilter(x))
                                   .ToList();
            // Tokens are grouped by range group, and tokens with no range group key are ignored.
            var groupedTokensWithRanges = tokens
                                          .GroupBy(x => x.Context[RangeToken.RangeGroupKey].Value)
                                          .Where(g => g.Key != null);

            var ranges = new List<DatesRangeLimits>();
            foreach (var groupedTokens in groupedTokensWithRanges)
            {
                // A relative date such as "this week" wins over explicit dates in the same group
                // and is converted by GetRangeLimits.
                var dateArgumentToken = (DateTextArgumentToken)groupedTokens.FirstOrDefault(x => x is DateTextArgumentToken);
                if (dateArgumentToken != null)
                {
                    var range = DatesRangeLimits.GetRangeLimits(dateArgumentToken);
                    ranges.Add(range);
                }
                else
                {
                    // Otherwise the last token of the group holds the collected bounds; the group
                    // is skipped unless both From and To are set.
                    var token = groupedTokens.Last();
                    var from = token.Context[RangeToken.FromValueKey].Value;
                    var to = token.Context[RangeToken.ToValueKey].Value;
                    if (from != null && to != null)
                    {
                        var rangeLimits = new DatesRangeLimits((DateTime)from, (DateTime)to);
                        // The range kind turns the bounds into an open-ended range in one
                        // direction with GreaterThanRange or LessThanRange.
                        if (token.Context[RangeToken.RangeKindKey].Value is DateAttributeGreaterToken)
                            rangeLimits = DatesRangeLimits.GreaterThanRange(rangeLimits);
                        if (token.Context[RangeToken.RangeKindKey].Value is DateAttributeLessToken)
                            rangeLimits = DatesRangeLimits.LessThanRange(rangeLimits);
                        ranges.Add(rangeLimits);
                    }
                }
            }

            // Without a complete range no term is added, so the attribute does not restrict the
            // search.
            if (!ranges.Any())
            {
                return;
            }

            var context = tokens.First().Context; // контекст родительского токена. Можно взять любой, так как у них он одинаковый
            // The occur of the first filtered token is used for the whole AnyOf term.
            attributesQueryBuilder?.AddAnyOf(ranges.Select(toObjectSearchTerm).ToArray(), context.GetTermOccur());
        }

        /// <summary>
        /// Escapes a string attribute value for the query. A value longer than one character that
        /// starts with a quote has all its quotes removed and is escaped as a phrase, so "\"red
        /// door\"" searches the phrase red door. Anything else, including a lone quote, is escaped
        /// as a keyword; null and empty are returned as they are.
        /// </summary>
        protected string EscapeStringValue(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            value = value.Length > 1 && value[0] == '"'
                ? SearchExpressionBase.EscapeSearchPhrase(value.Replace("\"", string.Empty))
                : SearchExpressionBase.EscapeKeyword(value);
            return value;
        }

        /// <summary>
        /// Maps an "is set" token to an Exists term on the field of matching kind; element book
        /// attributes are checked as string fields. Any other token type throws
        /// NotSupportedException.
        /// </summary>
        internal static ISearchTerm GetAttributeField(AttributeIsSetToken token, string attributeName)
        {
            if (token is StringAttributeIsSetToken)
            {
                return AttributeFields.String(attributeName).Exists();
            }
            else if (token is DateTimeAttributeIsSetToken)
            {
                return AttributeFields.DateTime(attributeName).Exists();
            }
            else if (token is OrgUnitAttributeIsSetToken)
            {
                return AttributeFields.OrgUnit(attributeName).Exists();
            }
            else if (token is UserStateAttributeIsSetToken)
            {
                return AttributeFields.State(attributeName).Exists();
            }
            else if (token is IntegerNumberAttributeIsSetToken)
            {
                return AttributeFields.Integer(attributeName).Exists();
            }
            else if (token is FloatNumberAttributeIsSetToken)
            {
                return AttributeFields.Double(attributeName).Exists();
            }
            else if (token is ElementBookAttributeIsSetToken)
            {
                return AttributeFields.String(attributeName).Exists();
            }
            else if (token is BooleanAttributeIsSetToken)
            {
                return AttributeFields.Bool(attributeName).Exists();
            }
            else
            {
                throw new NotSupportedException(token.GetType().Name + " is not supported");
            }
        }

        /// <summary>
        /// Live types come before deleted ones, then by Title, so live types win bare titles and
        /// deleted namesakes get their Name as a suffix. These keys are also what
        /// GetTypesFromTokens matches token values against.
        /// </summary>
        protected Dictionary<string, IType> GetTypesWithUniqueDisplayNames()
        {
            return GetObjectsWithUniqueNames(
                GetSearchBrowsableTypes().OrderBy(t => t.IsDeleted).ThenBy(t => t.Title),
                x => x.Title,
                x => x.Name);
        }

        /// <summary>
        /// Walks from the "bim_modelRemarksFolder" type through all its descendants and returns
        /// every user type not excluded by HideFromSuggestionsKey; the starting type is included if
        /// it qualifies.
        /// </summary>
        protected IReadOnlyCollection<IType> GetSearchBrowsableTypes()
        {
            var userTypes = new HashSet<IType>();
            var visitedTypeIds = new HashSet<int>();
            GetSearchTypesRecursivelyImpl(_repository, visitedTypeIds, _repository.GetType("bim_modelRemarksFolder"), userTypes);

            return userTypes.ToList();
        }

        /// <summary>
        /// Depth-first walk; the visited id set stops cycles and makes a type reached by several
        /// paths get processed once.
        /// </summary>
        private void GetSearchTypesRecursivelyImpl(IObjectsRepository repository, HashSet<int> visitedTypes, IType type, ISet<IType> searchTypes)
        {
            if (visitedTypes.Contains(type.Id))
            {
                return;
            }

            visitedTypes.Add(type.Id);

            // Qualifying types are added, but children are walked either way, so a user type can
            // be reached under a service or excluded type.
            if (IsUserType(type) && !type.ParsedConfiguration().ExcludeFromSearch.Contains(HideFromSuggestionsKey))
            {
                searchTypes.Add(type);
            }

            foreach (var child in type.Children.Select(repository.GetType).ToArray())
            {
                GetSearchTypesRecursivelyImpl(repository, visitedTypes, child, searchTypes);
            }
        }

        /// <summary>
        /// A type counts only if it is not a service type and its kind is User.
        /// </summary>
        protected bool IsUserType(IType type)
        {
            return !type.IsService && type.Kind == TypeKind.User;
        }

        /// <summary>
        /// Builds a map from unique display key to object, in input order, so earlier objects keep
        /// simpler keys. The key is the display name if it is free, the id if the display name is
        /// blank, and "name (id)" otherwise. If that key is still taken, " (2)" is appended and
        /// then replaced by "(3)", "(4)" and so on until free. For three "Ann" entries with ids a1,
        /// a2, a2 the keys are "Ann", "Ann (a2)" and "Ann (a2) (2)".
        /// </summary>
        protected static Dictionary<string, T> GetObjectsWithUniqueNames<T>(
            IEnumerable<T> objects,
            Func<T, string> getDisplayName,
            Func<T, string> getUniqueId)
        {
            var dictionary = new Dictionary<string, T>();

            foreach (var t in objects)
            {
                var displayName = getDisplayName(t);
                string id = getUniqueId(t);
                string key = !string.IsNullOrWhiteSpace(displayName) && !(dictionary.ContainsKey(displayName))
                    ? displayName
                    : string.IsNullOrWhiteSpace(displayName)
                        ? id
                        : (displayName + " (" + id + ")").Trim();

                int suffixNumber = 2;
                while (dictionary.ContainsKey(key))
                {
                    key = suffixNumber == 2
                        ? $"{key} ({suffixNumber})"
                        : key.Replace($"({suffixNumber - 1})", $"({suffixNumber})");
                    ++suffixNumber;
                }

                dictionary.Add(key, t);
            }

            return dictionary;
        }

        /// <summary>
        /// Builds attribute-name suggestions for the attribute kind of the token. The types come
        /// from the token's "TypeArgumentToken" context as id strings; blank entries are dropped,
        /// and with none left every browsable type is used. When more than one type is chosen, only
        /// attributes present in all of them are offered.
        /// </summary>
        protected List<PresetItem> GetValidAttributesList(AttributeNameTokenBase target)
        {
            var specifiedTypesNames = target.Context["TypeArgumentToken"].Value as List<string> ?? new List<string>();
            specifiedTypesNames = specifiedTypesNames.Where(x => !string.IsNullOrEmpty(x)).ToList();
            var allTypes = GetSearchBrowsableTypes().OrderBy(x => x.IsDeleted).ThenBy(x => x.Sort);
            var allSpecifiedTypes = allTypes.Where(x =>
                                                       !specifiedTypesNames.Any() ||
                                                       specifiedTypesNames.Contains(x.Id.ToString()))
                                            .ToList();
            // Only attributes whose type fits the token's kind are listed; for example, a string
            // token also accepts Numerator attributes.
            var complimentaryTypes = GetComplimentaryAttrTypes(target);
            return BuildItemsIntersection(
                allSpecifiedTypes,
                specifiedTypesNames.Count > 1,
                type =>
                {
                    var result = new Dictionary<string, PresetItem>();
                    foreach (var attr in type.Attributes.Where(x => complimentaryTypes.Contains(x.Type))
                                             .OrderBy(x => x.DisplaySortOrder))
                    {
                        // Attributes with the same name and title in different types share this
                        // key, which is what lets them merge or intersect across types.
                        // AttrTypeToString always returns an empty string, so the last part adds
                        // nothing. Two attributes with the same key in one type make result.Add
                        // throw.
                        var key = attr.Name + "\\" + attr.Title + "\\" + AttrTypeToString(attr.Type);
                        var info = AttrTypeToString(attr.Type);
                        // With exactly one type chosen there is no type tooltip; otherwise it
                        // starts with this type, and each further type with the same attribute is
                        // appended by the duplicate handler below.
                        var typeTooltip = specifiedTypesNames.Count == 1 ? null : GetTooltipEntryForType(type);
                        var presetItem = new PresetItem(
                            attr.Title,
                            attr.Title,
                            attr.Name,
                            info,
                            !attr.GetExcludeFromSearch(),
                            type.IsDeleted)
                                         {
                                             Tooltip = typeTooltip != null
                                                 ? Resources.TypesListTooltip + typeTooltip
                                                 : null,
                                             Sort = attr.DisplaySortOrder + type.Sort * 100 + (type.IsDeleted ? 10000 : 0)
                                         };
                        result.Add(key, presetItem);
                    }

                    return result;
                },
                (presetItem, type) => presetItem.Tooltip += GetTooltipEntryForType(type));
        }

        /// <summary>
        /// Disabled merges every element's items as a union; NextIteration makes the first element
        /// seed the result and then switches to ThisIteration, in which each later element keeps
        /// only the keys it shares.
        /// </summary>
        enum ListIntersectionMode
        {
            Disabled,
            NextIteration,
            ThisIteration
        }

        /// <summary>
        /// Maps the attribute-name token's kind to the attribute types it can match: Double and
        /// Decimal for float tokens, String and Numerator for string tokens. An unknown token gets
        /// an empty list, which yields no attribute suggestions.
        /// </summary>
        private List<AttributeType> GetComplimentaryAttrTypes(AttributeNameTokenBase token)
        {
            if (token is StringAttributeNameToken)
                return new List<AttributeType> { AttributeType.String, AttributeType.Numerator };
            if (token is DateAttributeNameToken)
                return new List<AttributeType> { AttributeType.DateTime };
            if (token is FloatNumberAttributeNameToken)
                return new List<AttributeType> { AttributeType.Double, AttributeType.Decimal };
            if (token is IntegerNumberAttributeNameToken)
                return new List<AttributeType> { AttributeType.Integer };
            if (token is UserStateAttributeNameToken)
                return new List<AttributeType> { AttributeType.UserState };
            if (token is OrgUnitAttributeNameToken)
                return new List<AttributeType> { AttributeType.OrgUnit };
            if (token is ElementBookAttributeNameToken)
                return new List<AttributeType> { AttributeType.ElementBook };
            if (token is BooleanAttributeNameToken)
                return new List<AttributeType> { AttributeType.Boolean };
            return new List<AttributeType>();
        }

        private string AttrTypeToString(AttributeType type) => string.Empty;

        /// <summary>
        /// One tooltip line per type; a deleted type gets the DeletedType label after a dash.
        /// </summary>
        protected string GetTooltipEntryForType(IType type) =>
            Environment.NewLine + type.Title + (type.IsDeleted ? " - " + Resources.DeletedType : string.Empty);

        /// <summary>
        /// Narrows supportedTypes by the expression's type and attribute tokens, starting from all
        /// of them. Must type tokens keep only the named types and MustNot tokens remove theirs;
        /// other occurs only mark the result as filtered. Attribute-name tokens then keep only
        /// types having an attribute whose Title equals a token value. A null expression returns
        /// nothing and leaves isFiltered false.
        /// </summary>
        protected IEnumerable<IType> GetTypesFromExpression<TTokenType>(ISearchExpression expression,
                                                                        IReadOnlyCollection<IType> supportedTypes,
                                                                        out bool isFiltered)
            where TTokenType : TypeArgumentToken
        {
            isFiltered = false;
            if (expression == null)
            {
                return Array.Empty<IType>();
            }

            var typeIds = new HashSet<int>(supportedTypes.Select(x => x.Id));
            var inputTypes = expression.Tokens.OfType<TTokenType>().ToList();
            if (inputTypes.Any())
            {
                // Token values are resolved by unique display name, so a value such as "Plan
                // (plan_b)" must match the key exactly; unmatched values are dropped and do not
                // narrow the set.
                var mustIncludeTypesTokens = GetTypesFromTokens(inputTypes.Where(x => x.Context.GetTermOccur() == TermOccur.Must));
                if (mustIncludeTypesTokens.Any())
                {
                    typeIds.IntersectWith(mustIncludeTypesTokens.Select(x => x.Id));
                }

                var mustNotIncludeTypesTokens = GetTypesFromTokens(inputTypes.Where(x => x.Context.GetTermOccur() == TermOccur.MustNot));
                if (mustNotIncludeTypesTokens.Any())
                {
                    typeIds.ExceptWith(mustNotIncludeTypesTokens.Select(x => x.Id));
                }

                isFiltered = true;
            }

            var attributesTokens = expression.Tokens.OfType<AttributeNameTokenBase>().ToList();
            if (attributesTokens.Any())
            {
                var attributeNames = new HashSet<string>(
                    attributesTokens
                        .Select(x => x.Value)
                        .Distinct());

                // A type survives if any of its attributes matches any of the named attributes,
                // not necessarily all of them.
                var attributesTypeIds = supportedTypes.Where(
                                                          t => t.Attributes.Any(a => attributeNames.Contains(a.Title)))
                                                      .Select(x => x.Id);

                typeIds.IntersectWith(attributesTypeIds);
                isFiltered = true;
            }

            // Evaluated lazily and keeps the order of supportedTypes.
            return supportedTypes.Where(t => typeIds.Contains(t.Id));
        }

        /// <summary>
        /// Rebuilds the display-name map on every call; token values with no matching key are
        /// skipped silently.
        /// </summary>
        protected List<IType> GetTypesFromTokens(IEnumerable<TypeArgumentToken> typeArguments)
        {
            var tokens = new List<IType>();
            var typesWithDisplayNames = GetTypesWithUniqueDisplayNames();
            foreach (var typeArgumentToken in typeArguments)
            {
                if (typesWithDisplayNames.TryGetValue(typeArgumentToken.Value, out var token))
                {
                    tokens.Add(token);
                }
            }

            return tokens;
        }

        /// <summary>
        /// A missing context counts as Must. A context whose "TermOccur" entry is not a TermOccur
        /// gives the enum's default value.
        /// </summary>
        public static TermOccur GetTermOccur(ITokenContext context)
        {
            if (context == null)
            {
                // Это не токен, у него не будет контекста.
                return TermOccur.Must;
            }

            return (context["TermOccur"].Value as TermOccur?).GetValueOrDefault();
        }

        /// <summary>
        /// Merges per-element item dictionaries by key. Without intersection the first item for a
        /// key is kept, and onItemDuplicated runs for each later element that has the same key.
        /// With intersection the first element seeds the result and each later element removes keys
        /// it lacks. For A{x, y} and B{y, z}, union gives x, y, z with y reported for B, and
        /// intersection gives only y. An empty source gives an empty list.
        /// </summary>
        protected List<TOut> BuildItemsIntersection<TIn, TOut>(
            List<TIn> sourceElements,
            bool intersect,
            Func<TIn, Dictionary<string, TOut>> buildItemsForElement,
            Action<TOut, TIn> onItemDuplicated)
        {
            var resultItemsIntersection = new Dictionary<string, TOut>();

            var reduceToIntersection = intersect ? ListIntersectionMode.NextIteration : ListIntersectionMode.Disabled;
            foreach (var element in sourceElements)
            {
                var presetItemsForCurrentElement = buildItemsForElement(element);
                ProcessIntersection(onItemDuplicated, resultItemsIntersection, reduceToIntersection, element, presetItemsForCurrentElement);
                // The switch after the first element is what lets the seeding step reuse the union
                // branch of ProcessIntersection.
                if (reduceToIntersection == ListIntersectionMode.NextIteration)
                {
                    reduceToIntersection = ListIntersectionMode.ThisIteration;
                }
            }

            return resultItemsIntersection.Values.ToList();
        }

        /// <summary>
        /// Applies one element's items to the running result, either intersecting or merging
        /// according to the mode.
        /// </summary>
        private static void ProcessIntersection<TIn, TOut>(
            Action<TOut, TIn> onItemDuplicated,
            Dictionary<string, TOut> resultItemsIntersection,
            ListIntersectionMode reduceToIntersection,
            TIn element,
            Dictionary<string, TOut> presetItemsForCurrentElement)
        {
            if (reduceToIntersection == ListIntersectionMode.ThisIteration)
            {
                // When intersecting, the items kept are the earlier ones; the current element only
                // decides which survive and is reported to onItemDuplicated.
                var intersectedWithCurrentIterationKeys = resultItemsIntersection.Keys.Intersect(presetItemsForCurrentElement.Keys)
                                                                                 .ToList();
                // Keys are copied first because removing from a dictionary while enumerating its
                // Keys throws InvalidOperationException.
                foreach (var key in resultItemsIntersection.Keys.ToList())
                {
                    if (intersectedWithCurrentIterationKeys.Contains(key))
                    {
                        onItemDuplicated(resultItemsIntersection[key], element);
                    }
                    else
                    {
                        resultItemsIntersection.Remove(key);
                    }
                }
            }
            else
            {
                // In union and seeding mode new keys are added, and existing keys keep their first
                // item.
                foreach (var key in presetItemsForCurrentElement.Keys)
                {
                    if (resultItemsIntersection.ContainsKey(key))
                    {
                        onItemDuplicated(resultItemsIntersection[key], element);
                    }
                    else
                    {
                        resultItemsIntersection.Add(key, presetItemsForCurrentElement[key]);
                    }
                }
            }
        }
    }

}
