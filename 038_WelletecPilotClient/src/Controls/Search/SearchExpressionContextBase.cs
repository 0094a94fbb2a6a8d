using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Welletec.Pilot.Client.Controls.Search.Tools;
using Welletec.Pilot.ClientCore.Search;
using Welletec.Pilot.ClientCore.Search.Fields;
using Welletec.Pilot.Common.Search;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.Theme.Controls.SearchBox.PresetItems;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.SearchExpression.Tokens;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;
using ISearchTerm = Welletec.Pilot.SDK.ISearchTerm;

namespace Welletec.Pilot.Client.Controls.Search
{
    /// <summary>
    /// What the client's search contexts (documents, tasks, annotations, document filters) share:
    /// the values the search box offers for types, attributes, people, user states and dates, and
    /// the parts of a query built from an expression's tokens (words and phrases, object ids,
    /// attribute values, user states, people's positions, sorting). Each token's term goes in with
    /// the occur the token carries ("-" before it makes it MustNot).
    /// </summary>
    public abstract class SearchExpressionContextBase : ISearchExpressionContext
    {
        protected readonly IContextWrapper _context;
        protected readonly IDialogService _dialogService;
        protected readonly IProjectionsRepository _repository;
        protected readonly IConnectionListener _connectionListener;

        protected SearchExpressionContextBase(IContextWrapper context, IDialogService dialogService)
        {
            _context = context;
            _dialogService = dialogService;
            _repository = context.GetRepository();
            _connectionListener = context.GetConnectionListener(dialogService.UiThreadDispatcher);
        }

        public abstract ISearchExpressionFactory SearchExpressionFactory { get; }

        /// <summary>
        /// The context that reads the saved (invariant) form of this context's expressions.
        /// </summary>
        public abstract ISearchExpressionContext InvariantCultureContext { get; }

        public virtual bool IsInvariantCulture => false;

        /// <summary>
        /// The name under which a type's search configuration hides it from this search.
        /// </summary>
        protected abstract string TypesFilter { get; }

        protected abstract IReadOnlyCollection<INType> GetSearchBrowsableTypes();

        /// <summary>
        /// Types (by id), attributes of the searchable types (by name), people (by id; "me" for the
        /// current person) and date presets. Other tokens get no values.
        /// </summary>
        public virtual IEnumerable<IPresetItem> GetPresetItems(IToken target)
        {
            if (target is TypeArgumentToken)
            {
                return GetObjectsWithUniqueNames(
                        GetSearchBrowsableTypes().OrderBy(x => x.IsDeleted).ThenBy(x => x.Sort), x => x.Title, x => x.Name)
                    .Select(x => (IPresetItem)new PresetItem(x.Value.Id.ToString(), x.Key, isDeleted: x.Value.IsDeleted));
            }

            if (target is AttributeNameTokenBase)
            {
                // Attributes go by their title, in the typed and the saved form alike (the task
                // search writes its sort clause so); the name shows as the tooltip.
                return GetBrowsableAttributes(target.GetType())
                    .GroupBy(x => x.Title)
                    .Select(x => (IPresetItem)new PresetItem(x.Key, x.Key, x.First().Name));
            }

            if (target is OrgUnitArgumentTokenBase orgUnitToken)
            {
                if (orgUnitToken.Kind == OrgUnitArgumentTokenKind.Me || orgUnitToken.Kind == OrgUnitArgumentTokenKind.MyMainPosition)
                    return new List<IPresetItem> { new PresetItem(Welletec.Pilot.Common.SearchTokenAliases.OrgUnitMeTokenAlias, orgUnitToken.Hint) };

                if (orgUnitToken.Kind == OrgUnitArgumentTokenKind.BelongsToDepartment)
                {
                    var departments = _repository.GetOrganisationUnits().Values
                        .Where(x => x.Kind == OrgUnitKind.Department)
                        .OrderBy(x => x.IsDeleted).ThenBy(x => x.Title);
                    return GetObjectsWithUniqueNames(departments, x => x.Title, x => x.Id.ToString(CultureInfo.InvariantCulture))
                        .Select(x => (IPresetItem)new PresetItem(x.Value.Id.ToString(), x.Key, isDeleted: x.Value.IsDeleted));
                }

                return GetPersonsWithUniqueDisplayNames()
                    .Select(x => (IPresetItem)new PresetItem(x.Value.Id.ToString(), x.Key, isDeleted: x.Value.IsDeleted))
                    .Where(x => !string.IsNullOrEmpty(x.DisplayValue));
            }

            if (target is DateTextArgumentToken)
            {
                return new[]
                {
                    DateTextArgumentToken.Today, DateTextArgumentToken.Yesterday, DateTextArgumentToken.ThisWeek,
                    DateTextArgumentToken.LastWeek, DateTextArgumentToken.ThisMonth, DateTextArgumentToken.LastMonth,
                    DateTextArgumentToken.ThisYear, DateTextArgumentToken.LastYear
                }.Select(x => (IPresetItem)new PresetItem(x, x));
            }

            return new List<IPresetItem>();
        }

        /// <summary>
        /// Every token the grammar offers next is kept.
        /// </summary>
        public virtual IList<IToken> ValidateNextTokens(ISearchExpression expression, IToken token, IList<IToken> nextTokens)
        {
            return nextTokens;
        }

        /// <summary>
        /// A type users create objects of: not a service type, of the user kind.
        /// </summary>
        protected bool IsUserType(INType type)
        {
            return !type.IsService && type.Kind == TypeKind.User;
        }

        /// <summary>
        /// The user states of the metadata that are not deleted, by id.
        /// </summary>
        protected IEnumerable<IPresetItem> GetUserStatePresetItems()
        {
            return _repository.GetMetadata().UserStates
                .Where(x => !x.IsDeleted)
                .Select(x => (IPresetItem)new PresetItem(x.Id.ToString(), x.Title));
        }

        /// <summary>
        /// The searchable types the expression's T tokens name (by id, or by title when typed
        /// freely); all searchable types when it names none (hasTypeTokens false).
        /// </summary>
        protected IEnumerable<INType> GetTypesFromExpression<T>(ISearchExpression expression, out bool hasTypeTokens)
            where T : IArgumentToken
        {
            var tokens = expression.Tokens.OfType<T>().ToList();
            var types = GetSearchBrowsableTypes();
            hasTypeTokens = tokens.Any();
            if (!hasTypeTokens)
                return types;

            return types.Where(type => tokens.Any(token =>
                    token.Id != null
                        ? token.Id == type.Id.ToString(CultureInfo.InvariantCulture)
                        : string.Equals(token.Value, type.Title, StringComparison.CurrentCultureIgnoreCase)))
                .ToList();
        }

        /// <summary>
        /// Words that are object ids search for those objects. True when such an id was added.
        /// </summary>
        protected bool AddIdSearch(ISearchExpression expression, IQueryBuilder queryBuilder)
        {
            if (queryBuilder == null)
                return false;

            var added = false;
            foreach (var group in GetPhraseTokens(expression).GroupBy(x => x.Context.GetTermOccur()))
            {
                var ids = group.Select(x => Guid.TryParse(x.Value, out var id) ? id : (Guid?)null)
                    .Where(x => x.HasValue)
                    .Select(x => x.Value)
                    .Distinct()
                    .ToArray();
                if (!ids.Any())
                    continue;
                queryBuilder.Add(ObjectFields.Id.BeAnyOf(ids), group.Key);
                added = true;
            }
            return added;
        }

        /// <summary>
        /// Words and quoted phrases (those that are not object ids) must all be found in the
        /// objects' text, and in the files' content when files are searched too.
        /// </summary>
        protected void AddSearchPhrasesSearch(ISearchExpression expression, IQueryBuilder attributesQueryBuilder, IQueryBuilder filesQueryBuilder = null)
        {
            foreach (var group in GetPhraseTokens(expression)
                         .Where(x => !Guid.TryParse(x.Value, out _))
                         .GroupBy(x => x.Context.GetTermOccur()))
            {
                var phrases = group
                    .Select(x => x is QuotedSearchPhraseToken
                        ? SearchExpressionBase.EscapeSearchPhrase(x.Value)
                        : SearchExpressionBase.EscapeKeyword(x.Value))
                    .ToArray();
                attributesQueryBuilder?.Add(ObjectFields.AllText.ContainsAll(phrases), group.Key);
                filesQueryBuilder?.Add(FileFields.FileContent.ContainsAll(phrases), group.Key);
            }
        }

        /// <summary>
        /// The attribute values of the expression, each under the attribute name token before it:
        /// strings, numbers (exact, greater or less than), people (their positions), user states,
        /// yes/no and "is set". Values of one attribute with the same occur match any one of them.
        /// </summary>
        protected void AddAttributesSearch(ISearchExpression expression, IQueryBuilder attributesQueryBuilder, List<IQueryBuilder> contextQueryBuilders)
        {
            if (attributesQueryBuilder == null)
                return;

            AttributeNameTokenBase nameToken = null;
            IToken previous = null;
            var terms = new List<(string Attribute, TermOccur Occur, ISearchTerm Term)>();
            foreach (var token in expression.Tokens)
            {
                if (token is AttributeNameTokenBase name)
                {
                    nameToken = name;
                }
                else if (nameToken != null)
                {
                    var attributeName = GetAttributeName(nameToken.GetType(), nameToken.Value);
                    var occur = token.Context.GetTermOccur();
                    var term = GetAttributeTerm(nameToken, attributeName, token, previous);
                    if (term != null)
                        terms.Add((attributeName, occur, term));
                    else if (token is AttributeIsSetToken isSetToken)
                        AddIsSetSearch(attributesQueryBuilder, attributeName, GetAttributeField(isSetToken, attributeName), occur);
                }

                if (!(token is VisualElements.Controls.SearchBox.Grammar.Tokens.WhitespaceTokenBase))
                    previous = token;
            }

            foreach (var group in terms.GroupBy(x => (x.Attribute, x.Occur)))
            {
                attributesQueryBuilder.AddAnyOf(group.Select(x => x.Term).ToArray(), group.Key.Occur);
            }
        }

        /// <summary>
        /// An attribute counts as set when its field exists.
        /// </summary>
        protected virtual void AddIsSetSearch(IQueryBuilder queryBuilder, string attributeName, IField field, TermOccur termOccur)
        {
            queryBuilder.Add(field.Exists(), termOccur);
        }

        /// <summary>
        /// The user states the expression's state tokens name: any one of them.
        /// </summary>
        protected void AddUserStatesSearch(IQueryBuilder queryBuilder, ISearchExpression expression)
        {
            if (queryBuilder == null)
                return;

            foreach (var group in expression.Tokens.OfType<DocumentStateArgumentToken>().GroupBy(x => x.Context.GetTermOccur()))
            {
                var states = group.Select(x => Guid.TryParse(x.Id, out var id) ? id : (Guid?)null)
                    .Where(x => x.HasValue)
                    .Select(x => x.Value)
                    .Distinct()
                    .ToArray();
                if (states.Any())
                    queryBuilder.Add(ObjectFields.StateId.BeAnyOf(states), group.Key);
            }
        }

        /// <summary>
        /// The states searched when the expression requires none (the recycle bin's context: its
        /// deleted objects).
        /// </summary>
        protected virtual ObjectState[] DefaultObjectStates => new[] { ObjectState.Alive, ObjectState.Frozen };

        /// <summary>
        /// The object states the expression's state tokens name (by the state's name);
        /// DefaultObjectStates when none is required. Never null: the required states.
        /// </summary>
        protected ObjectState[] AddObjectStatesQuery(ISearchExpression expression, IQueryBuilder queryBuilder)
        {
            var groups = expression.Tokens.OfType<StateArgumentToken>()
                .GroupBy(x => x.Context.GetTermOccur())
                .ToDictionary(x => x.Key, x => x
                    .Select(token => Enum.TryParse<ObjectState>(token.Id, out var state) ? state : (ObjectState?)null)
                    .Where(state => state.HasValue)
                    .Select(state => state.Value)
                    .Distinct()
                    .ToArray());

            var states = groups.TryGetValue(TermOccur.Must, out var required) && required.Any()
                ? required
                : DefaultObjectStates;
            queryBuilder?.Must(ObjectFields.ObjectState.BeAnyOf(states));
            if (groups.TryGetValue(TermOccur.MustNot, out var excluded) && excluded.Any())
                queryBuilder?.MustNot(ObjectFields.ObjectState.BeAnyOf(excluded));
            return states;
        }

        /// <summary>
        /// The dates of the tokens tokenFilter picks (those of one date keyword): each value after
        /// the keyword (a named period, a year, month or day, a range "a..b", "&gt; a", "&lt; a")
        /// is one range; the objects (and the files, where a files term is given) must fall in any
        /// one of them.
        /// </summary>
        protected void AddDateSearch(
            Func<IToken, bool> tokenFilter,
            Func<DatesRangeLimits, ISearchTerm> toObjectSearchTerm,
            Func<DatesRangeLimits, ISearchTerm> toFileSearchTerm,
            ISearchExpression expression,
            IQueryBuilder attributesQueryBuilder,
            IQueryBuilder filesQueryBuilder = null)
        {
            var tokens = expression.Tokens.Where(tokenFilter).ToList();
            var ranges = tokens
                .GroupBy(x => x.Context[RangeToken.RangeGroupKey].Value)
                .Where(x => x.Key != null)
                .Select(x => GetDatesRange(x.ToList()))
                .Where(x => x != null)
                .ToList();
            if (!ranges.Any())
                return;

            // The keyword's occur ("-" before it) holds for all its values.
            var occur = tokens.First().Context.GetTermOccur();
            attributesQueryBuilder?.AddAnyOf(ranges.Select(toObjectSearchTerm).ToArray(), occur);
            var fileTerms = ranges.Select(toFileSearchTerm).Where(x => x != null).ToArray();
            if (fileTerms.Any())
                filesQueryBuilder?.AddAnyOf(fileTerms, occur);
        }

        /// <summary>
        /// The older task search's form (038 Tasks/TaskSearchExpressionContext, over the client's
        /// older query builder): the objects must fall in any one of the ranges; the files term is
        /// not used there.
        /// </summary>
        protected void AddDateSearch(
            Func<IToken, bool> tokenFilter,
            Func<DatesRangeLimits, Client.Search.ISearchTerm> toObjectSearchTerm,
            Func<DatesRangeLimits, Client.Search.ISearchTerm> toFileSearchTerm,
            ISearchExpression expression,
            Client.Search.IQueryBuilder queryBuilder)
        {
            var ranges = expression.Tokens.Where(tokenFilter)
                .GroupBy(x => x.Context[RangeToken.RangeGroupKey].Value)
                .Where(x => x.Key != null)
                .Select(x => GetDatesRange(x.ToList()))
                .Where(x => x != null)
                .ToList();
            if (ranges.Any())
                queryBuilder.MustAnyOf(ranges.Select(toObjectSearchTerm).ToArray());
        }

        /// <summary>
        /// The older task search's enum filters: the values of the expression's T tokens (their
        /// preset ids, the enum names), any of which the objects must hold.
        /// </summary>
        protected void AddEnumFieldSearch<T, TEnum>(Func<TEnum[], Client.Search.ISearchTerm> toSearchTerm, ISearchExpression expression, Client.Search.IQueryBuilder queryBuilder)
            where T : ArgumentTokenBase where TEnum : struct
        {
            var values = expression.Tokens.OfType<T>()
                .Select(x => Enum.TryParse<TEnum>(x.Id ?? x.Value, true, out var value) ? (TEnum?)value : null)
                .Where(x => x.HasValue)
                .Select(x => x.Value)
                .Distinct()
                .ToArray();
            if (values.Any())
                queryBuilder.Must(toSearchTerm(values));
        }

        /// <summary>
        /// The older task search's people filters: the ids of the expression's T tokens (people
        /// picked by id; a "me" token has none), turned by getIds into positions, added by add with
        /// the tokens' occur.
        /// </summary>
        protected void AddIntFieldSearch<T>(Func<int[], int[]> getIds, Action<Client.Search.IQueryBuilder, int[], TermOccur> add, ISearchExpression expression, Client.Search.IQueryBuilder queryBuilder)
            where T : ArgumentTokenBase
        {
            var tokens = expression.Tokens.OfType<T>().ToList();
            if (!tokens.Any())
                return;

            var ids = tokens.Select(x => int.TryParse(x.Id ?? x.Value, out var id) ? (int?)id : null)
                .Where(x => x.HasValue)
                .Select(x => x.Value)
                .ToArray();
            var positions = getIds(ids);
            if (positions.Any())
                add(queryBuilder, positions, tokens.First().Context.GetTermOccur());
        }

        /// <summary>
        /// People or positions of the expression's T tokens, as getIds gives them, added by add
        /// with the tokens' occur.
        /// </summary>
        protected void AddOrgUnitFieldSearch<T>(
            Func<IEnumerable<OrgUnitArgumentTokenBase>, int[]> getIds,
            Action<IQueryBuilder, int[], TermOccur> add,
            ISearchExpression expression,
            IQueryBuilder queryBuilder) where T : OrgUnitArgumentTokenBase
        {
            if (queryBuilder == null)
                return;

            foreach (var group in expression.Tokens.OfType<T>().GroupBy(x => x.Context.GetTermOccur()))
            {
                var ids = getIds(group);
                if (ids.Any())
                    add(queryBuilder, ids, group.Key);
            }
        }

        /// <summary>
        /// The positions an org unit token stands for: the current person's (all, or the main
        /// one), the positions within a department, or the positions of the person it names.
        /// </summary>
        protected IEnumerable<int> GetPositions(OrgUnitArgumentTokenBase token)
        {
            switch (token.Kind)
            {
                case OrgUnitArgumentTokenKind.Me:
                    return _repository.CurrentPerson().Positions;
                case OrgUnitArgumentTokenKind.MyMainPosition:
                    return _repository.CurrentPerson().Positions.Take(1);
                case OrgUnitArgumentTokenKind.BelongsToDepartment:
                    return int.TryParse(token.Id, out var unitId) ? GetDepartmentPositions(unitId) : Enumerable.Empty<int>();
                default:
                    return int.TryParse(token.Id, out var personId) && _repository.GetPeople().TryGetValue(personId, out var person)
                        ? person.Positions
                        : Enumerable.Empty<int>();
            }
        }

        /// <summary>
        /// The sorting the expression's sort clause gives, in its order; null without one.
        /// </summary>
        protected IReadOnlyList<SortCriterion> GetSortCriteria(ISearchExpression expression)
        {
            var criteria = expression.Tokens
                .Select(x => x.Context?[SortByToken.SortCriteriasKey]?.Value as List<SortCriteria>)
                .LastOrDefault(x => x != null && x.Any());
            return criteria?
                .Select(x => new SortCriterion(x.SortFieldSource, x.SortFieldType,
                    x.SortFieldSource == SortFieldSource.Attribute ? GetAttributeName(GetAttributeType(x.SortFieldType), x.FieldName) : x.FieldName,
                    x.Ascending))
                .ToList();
        }

        /// <summary>
        /// A value in quotes is searched as a phrase (its quotes dropped), any other as a word.
        /// </summary>
        protected string EscapeStringValue(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;

            return value.Length > 1 && value[0] == '"'
                ? SearchExpressionBase.EscapeSearchPhrase(value.Replace("\"", string.Empty))
                : SearchExpressionBase.EscapeKeyword(value);
        }

        /// <summary>
        /// The culture-independent form of the tokens: keywords by their serialization alias,
        /// arguments by their preset id, or their value when they have none.
        /// </summary>
        public string ToInvariantExpressionString(IEnumerable<IToken> tokens)
        {
            var result = new StringBuilder();
            foreach (var token in tokens)
            {
                if (token is IKeywordToken keyword)
                    result.Append(keyword.SerializationAlias);
                else if (token is IArgumentToken argument)
                    result.Append(argument.Id ?? argument.Value);
            }
            return result.ToString();
        }

        public string ToInvariantExpressionString(ISearchExpression expression)
        {
            return ToInvariantExpressionString(expression.Tokens);
        }

        /// <summary>
        /// Reads a saved (invariant) expression with the invariant context; its tokens show in the
        /// user's language.
        /// </summary>
        public ISearchExpression ToLocalizedExpression(string invariantExpressionString, ISearchExpressionFactory factory)
        {
            return factory.Parse(invariantExpressionString, InvariantCultureContext);
        }

        /// <summary>
        /// Names unique for display: a taken or empty name gets the unique id ("Name (id)"), then a
        /// counter.
        /// </summary>
        protected static Dictionary<string, T> GetObjectsWithUniqueNames<T>(IEnumerable<T> objects, Func<T, string> getDisplayName, Func<T, string> getUniqueId)
        {
            var result = new Dictionary<string, T>();
            foreach (var item in objects)
            {
                var displayName = getDisplayName(item);
                var key = !string.IsNullOrWhiteSpace(displayName) && !result.ContainsKey(displayName)
                    ? displayName
                    : string.IsNullOrWhiteSpace(displayName) ? getUniqueId(item) : $"{displayName} ({getUniqueId(item)})".Trim();
                var number = 2;
                while (result.ContainsKey(key))
                {
                    key = number == 2 ? $"{key} ({number})" : key.Replace($"({number - 1})", $"({number})");
                    number++;
                }
                result.Add(key, item);
            }
            return result;
        }

        /// <summary>
        /// People not deleted first (keeping their plain names), then the deleted ones.
        /// </summary>
        protected Dictionary<string, INPerson> GetPersonsWithUniqueDisplayNames()
        {
            var people = _repository.GetPeople().Values.ToList();
            var sorted = people.Where(x => !x.IsDeleted).OrderBy(x => x.DisplayName)
                .Concat(people.Where(x => x.IsDeleted).OrderBy(x => x.DisplayName));
            return GetObjectsWithUniqueNames(sorted, x => x.DisplayName, x => x.Id.ToString(CultureInfo.InvariantCulture));
        }

        private static IEnumerable<IArgumentToken> GetPhraseTokens(ISearchExpression expression)
        {
            return expression.Tokens
                .Where(x => x is SearchPhraseToken || x is QuotedSearchPhraseToken)
                .Cast<IArgumentToken>()
                .Where(x => !string.IsNullOrEmpty(x.Value));
        }

        /// <summary>
        /// One value of a date keyword: a date or period, or a range from the first to the end of
        /// the second; after "&gt;" or "&lt;" what lies after or before it.
        /// </summary>
        private static DatesRangeLimits GetDatesRange(IList<IToken> tokens)
        {
            var rangeIndex = tokens.ToList().FindIndex(x => x is DateRangeToken);
            var from = GetDateLimits(rangeIndex < 0 ? tokens : tokens.Take(rangeIndex));
            var to = rangeIndex < 0 ? from : GetDateLimits(tokens.Skip(rangeIndex + 1));
            if (from == null || to == null)
                return null;

            var range = new DatesRangeLimits(from.From, to.To);
            var kind = tokens.Last().Context[RangeToken.RangeKindKey].Value;
            if (kind is DateAttributeGreaterToken)
                return DatesRangeLimits.GreaterThanRange(range);
            if (kind is DateAttributeLessToken)
                return DatesRangeLimits.LessThanRange(range);
            return range;
        }

        /// <summary>
        /// A named period, or the year, month or day the date parts give; null when they give no
        /// date.
        /// </summary>
        private static DatesRangeLimits GetDateLimits(IEnumerable<IToken> tokens)
        {
            var list = tokens.ToList();
            var period = list.OfType<DateTextArgumentToken>().FirstOrDefault();
            if (period != null)
                return DatesRangeLimits.GetRangeLimits(period);

            var year = GetDatePart<YearToken>(list);
            var month = GetDatePart<MonthToken>(list);
            var day = month == null ? null : GetDatePart<DayToken>(list);
            if (year == null)
                return null;

            try
            {
                var start = new DateTime(year.Value, month ?? 1, day ?? 1);
                var end = day != null ? start.AddDays(1) : month != null ? start.AddMonths(1) : start.AddYears(1);
                return new DatesRangeLimits(start, end.AddTicks(-1));
            }
            catch (ArgumentOutOfRangeException)
            {
                return null;
            }
        }

        private static int? GetDatePart<T>(IEnumerable<IToken> tokens) where T : IArgumentToken
        {
            return tokens.OfType<T>()
                .Select(x => int.TryParse(x.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : (int?)null)
                .FirstOrDefault();
        }

        private ISearchTerm GetAttributeTerm(AttributeNameTokenBase nameToken, string attributeName, IToken token, IToken previous)
        {
            switch (token)
            {
                case StringAttributeValueToken stringToken:
                    return AttributeFields.String(attributeName).Be(EscapeStringValue(stringToken.Value));
                case ElementBookAttributeValueToken elementToken:
                    // an element book attribute holds its elements' ids as strings
                    return AttributeFields.String(attributeName).Be(EscapeStringValue(elementToken.Value));
                case NumberAttributeValueToken numberToken:
                    return GetNumberTerm(nameToken is FloatNumberAttributeNameToken, attributeName, numberToken.Value, previous);
                case OrgUnitArgumentTokenBase orgUnitToken:
                    return AttributeFields.OrgUnit(attributeName).BeAnyOf(GetPositions(orgUnitToken).Distinct().ToArray());
                case UserStateAttributeValueToken stateToken:
                    return Guid.TryParse(stateToken.Id, out var stateId) ? AttributeFields.State(attributeName).Be(stateId) : null;
                case BooleanAttributeValueYesToken _:
                    return AttributeFields.Bool(attributeName).Be(true);
                case BooleanAttributeValueNoToken _:
                    return AttributeFields.Bool(attributeName).Be(false);
                default:
                    return null;
            }
        }

        /// <summary>
        /// A number after "&gt;" or "&lt;" bounds the value from below or above; otherwise the
        /// value must equal it. Integers are compared on the whole part.
        /// </summary>
        private static ISearchTerm GetNumberTerm(bool isFloat, string attributeName, string text, IToken previous)
        {
            if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
                return null;

            var from = previous is NumberAttributeLessToken ? double.NegativeInfinity : value;
            var to = previous is NumberAttributeGreaterToken ? double.PositiveInfinity : value;
            if (isFloat)
            {
                return from == to
                    ? AttributeFields.Double(attributeName).Be(value)
                    : AttributeFields.Double(attributeName).BeInRange(from, to);
            }

            var fromInt = double.IsNegativeInfinity(from) ? long.MinValue : Convert.ToInt64(Math.Floor(from));
            var toInt = double.IsPositiveInfinity(to) ? long.MaxValue : Convert.ToInt64(Math.Floor(to));
            return fromInt == toInt
                ? AttributeFields.Integer(attributeName).Be(fromInt)
                : AttributeFields.Integer(attributeName).BeInRange(fromInt, toInt);
        }

        private static IField GetAttributeField(AttributeIsSetToken token, string attributeName)
        {
            switch (token)
            {
                case DateTimeAttributeIsSetToken _:
                    return AttributeFields.DateTime(attributeName);
                case OrgUnitAttributeIsSetToken _:
                    return AttributeFields.OrgUnit(attributeName);
                case UserStateAttributeIsSetToken _:
                    return AttributeFields.State(attributeName);
                case IntegerNumberAttributeIsSetToken _:
                    return AttributeFields.Integer(attributeName);
                case FloatNumberAttributeIsSetToken _:
                    return AttributeFields.Double(attributeName);
                case BooleanAttributeIsSetToken _:
                    return AttributeFields.Bool(attributeName);
                default:
                    // strings and element books are string fields
                    return AttributeFields.String(attributeName);
            }
        }

        /// <summary>
        /// The searchable types' attributes of the kind an attribute name token names.
        /// </summary>
        private IEnumerable<INAttribute> GetBrowsableAttributes(Type nameTokenType)
        {
            return GetBrowsableAttributes(GetAttributeType(nameTokenType));
        }

        private IEnumerable<INAttribute> GetBrowsableAttributes(MAttrType? attributeType)
        {
            return GetSearchBrowsableTypes()
                .SelectMany(x => x.Attributes)
                .Where(x => attributeType == null || x.Type == attributeType);
        }

        private string GetAttributeName(Type nameTokenType, string title)
        {
            return GetAttributeName(GetAttributeType(nameTokenType), title);
        }

        /// <summary>
        /// The name of the searchable attribute with the given title; the title itself when none
        /// has it.
        /// </summary>
        private string GetAttributeName(MAttrType? attributeType, string title)
        {
            return GetBrowsableAttributes(attributeType)
                .FirstOrDefault(x => string.Equals(x.Title, title, StringComparison.CurrentCultureIgnoreCase))?.Name ?? title;
        }

        private static MAttrType? GetAttributeType(SortFieldType fieldType)
        {
            switch (fieldType)
            {
                case SortFieldType.String: return MAttrType.String;
                case SortFieldType.DateTime: return MAttrType.DateTime;
                case SortFieldType.Integer: return MAttrType.Integer;
                case SortFieldType.Double: return MAttrType.Double;
                case SortFieldType.Decimal: return MAttrType.Decimal;
                case SortFieldType.OrgUnit: return MAttrType.OrgUnit;
                case SortFieldType.UserState: return MAttrType.UserState;
                case SortFieldType.Boolean: return MAttrType.Boolean;
                default: return null;
            }
        }

        private static MAttrType? GetAttributeType(Type nameTokenType)
        {
            if (typeof(SortStringAttributeNameToken).IsAssignableFrom(nameTokenType)) return MAttrType.String;
            if (typeof(SortDateAttributeNameToken).IsAssignableFrom(nameTokenType)) return MAttrType.DateTime;
            if (typeof(SortIntegerNumberAttributeNameToken).IsAssignableFrom(nameTokenType)) return MAttrType.Integer;
            if (typeof(SortFloatNumberAttributeNameToken).IsAssignableFrom(nameTokenType)) return MAttrType.Double;
            if (typeof(SortOrgUnitAttributeNameToken).IsAssignableFrom(nameTokenType)) return MAttrType.OrgUnit;
            if (typeof(SortUserStateAttributeNameToken).IsAssignableFrom(nameTokenType)) return MAttrType.UserState;
            if (typeof(SortBooleanAttributeNameToken).IsAssignableFrom(nameTokenType)) return MAttrType.Boolean;
            if (typeof(StringAttributeNameToken).IsAssignableFrom(nameTokenType)) return MAttrType.String;
            if (typeof(DateAttributeNameToken).IsAssignableFrom(nameTokenType)) return MAttrType.DateTime;
            if (typeof(IntegerNumberAttributeNameToken).IsAssignableFrom(nameTokenType)) return MAttrType.Integer;
            if (typeof(FloatNumberAttributeNameToken).IsAssignableFrom(nameTokenType)) return MAttrType.Double;
            if (typeof(OrgUnitAttributeNameToken).IsAssignableFrom(nameTokenType)) return MAttrType.OrgUnit;
            if (typeof(UserStateAttributeNameToken).IsAssignableFrom(nameTokenType)) return MAttrType.UserState;
            if (typeof(BooleanAttributeNameToken).IsAssignableFrom(nameTokenType)) return MAttrType.Boolean;
            if (typeof(ElementBookAttributeNameToken).IsAssignableFrom(nameTokenType)) return MAttrType.ElementBook;
            return null;
        }

        private IEnumerable<int> GetDepartmentPositions(int unitId)
        {
            var units = _repository.GetOrganisationUnits();
            var result = new List<int>();
            var pending = new Stack<int>();
            pending.Push(unitId);
            var visited = new HashSet<int>();
            while (pending.Count > 0)
            {
                var id = pending.Pop();
                if (!visited.Add(id) || !units.TryGetValue(id, out var unit))
                    continue;
                if (unit.Kind == OrgUnitKind.Position)
                    result.Add(id);
                foreach (var child in unit.Children)
                    pending.Push(child);
            }
            return result;
        }
    }
}
