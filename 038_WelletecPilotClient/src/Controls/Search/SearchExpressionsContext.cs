/*
 * Turns a parsed search-box expression into attribute and file query strings, and supplies
 * autocomplete presets for argument tokens. GetPresetItems offers fixed mode and date choices,
 * plus type and person names made unique by GetObjectsWithUniqueNames. GetSearchRequest later maps
 * those same names back to repository objects, so both sides must build names the same way.
 * ValidateNextTokens offers a search-mode token after whitespace in enterprise mode.
 * GetSearchRequest picks its targets from the mode token, then adds type, keyword, author and date
 * constraints to whichever builders exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Client.Controls.Search.Tokens;
using Welletec.Pilot.Client.Controls.Search.Tools;
using Welletec.Pilot.Client.Search;
using Welletec.Pilot.Client.Search.Tools;
using Welletec.Pilot.Core;
using Welletec.Pilot.Core.Search;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.VisualElements;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Theme.Controls.SearchBox.PresetItems;

namespace Welletec.Pilot.Client.Controls.Search
{
    public class SearchExpressionsContext : ISearchExpressionContext
    {
        private readonly IContextWrapper _context;
        /// <summary>
        /// Online state feeds the offered search-mode token and also decides whether a files query
        /// is emitted at all.
        /// </summary>
        private readonly IConnectionListener _connectionListener;

        /// <summary>
        /// Both dependencies are required; a null for either throws ArgumentNullException.
        /// </summary>
        public SearchExpressionsContext(IContextWrapper context, IConnectionListener connectionListener)
        {
            if (context == null) 
                throw new ArgumentNullException("context");

            if (connectionListener == null)
                throw new ArgumentNullException("connectionListener");

            _context = context;
            _connectionListener = connectionListener;
        }

        /// <summary>
        /// Chooses presets by the runtime token type; any token kind not tested here gets an empty
        /// list.
        /// </summary>
        public IEnumerable<IPresetItem> GetPresetItems(IToken target)
        {
            if (target is SearchModeArgumentToken)
            {
                return new List<IPresetItem>
                {
                    new PresetItem(0, Welletec.Pilot.VisualElements.LocalizationResources.SearchModeAttributesTokenAlias, true),
                    new PresetItem(0, Welletec.Pilot.VisualElements.LocalizationResources.SearchModeFilesTokenAlias, true),
                    new PresetItem(0, Welletec.Pilot.VisualElements.LocalizationResources.SearchModeFilesAndAttributesTokenAlias, false)
                };
            }

            if (target is TypeArgumentToken)
            {
                // The dictionary keys are the unique display names, so the preset text a user
                // picks is exactly the key GetTypesIds looks up later.
                return GetTypesWithUniqueDisplayNames().Select(x => new PresetItem(x.Value.Id, x.Key, true));
            }

            if (target is AuthorArgumentToken)
            {
                // A key is empty only when the display name is blank and the login is empty, and
                // such people are dropped here.
                return GetPersonsWithUniqueDisplayNames().Select(x => new PresetItem(x.Value.Id, x.Key, true))
                    .Where(x => !string.IsNullOrEmpty(x.DisplayValue));
            }

            if (target is DateTextArgumentToken)
            {
                return new List<IPresetItem>
                {
                    new PresetItem(Welletec.Pilot.VisualElements.LocalizationResources.DateTokenPresetToday),
                    new PresetItem(Welletec.Pilot.VisualElements.LocalizationResources.DateTokenPresetYesterday),
                    new PresetItem(Welletec.Pilot.VisualElements.LocalizationResources.DateTokenPresetThisWeek),
                    new PresetItem(Welletec.Pilot.VisualElements.LocalizationResources.DateTokenPresetLastWeek),
                    new PresetItem(Welletec.Pilot.VisualElements.LocalizationResources.DateTokenPresetThisMounth),
                    new PresetItem(Welletec.Pilot.VisualElements.LocalizationResources.DateTokenPresetLastMounth),
                    new PresetItem(Welletec.Pilot.VisualElements.LocalizationResources.DateTokenPresetThisYear),
                    new PresetItem(Welletec.Pilot.VisualElements.LocalizationResources.DateTokenPresetLastYear)
                };
            }

            return new List<IPresetItem>();
        }

        /// <summary>
        /// Only a token whose exact type is WhitespaceToken triggers this, not a subclass. The
        /// passed list is changed in place and returned.
        /// </summary>
        public IList<IToken> ValidateNextTokens(ISearchExpression expression, IToken token, IList<IToken> nextTokens)
        {
            var isEnterprise = _context.GetFeatureService().IsEnterprise;
            if (isEnterprise && token.GetType() == typeof(WhitespaceToken))
            {
                // The mode token is offered once; if the expression already holds one, nextTokens
                // is returned unchanged.
                var searchType = expression.Tokens.Any(x => x is SearchModeToken);
                if (!searchType)
                    nextTokens.Add(new SearchModeToken(_connectionListener.IsOnline));
            }

            return nextTokens;
        }

        public SearchRequest GetSearchRequest(ISearchExpression expression)
        {
            var searchTargets = GetSearchTargets(expression);
            // A null builder means that target is excluded, and every later step checks for null
            // before adding constraints.
            var objectQueryBuilder = searchTargets.HasFlag(SearchTarget.Attributes) ? QueryBuilder.CreateObjectQueryBuilder(_context.GetRepository()) : null;
            var filesQueryBuilder = searchTargets.HasFlag(SearchTarget.Files) ? QueryBuilder.CreateFilesQueryBuilder(_context) : null;

            // Throws ArgumentException if any type name in the expression matches no unique
            // display name.
            var typesIds = GetTypesIds(expression.Tokens.OfType<TypeArgumentToken>());
            if (typesIds.Any())
            {
                if (objectQueryBuilder != null)
                    objectQueryBuilder.Must(Client.Search.ObjectFields.TypeId.BeAnyOf(typesIds.Select(x => x.Id).ToArray()));

                // The files search is dropped unless at least one chosen type has files. With
                // types A (no files) and B (has files), the files query is kept.
                if (typesIds.FirstOrDefault(x => x.HasFiles) == null)
                    filesQueryBuilder = null;
            }


            // Unquoted phrases are escaped with wildcards kept, and quoted ones are wrapped in
            // quotes. Both builders require every resulting keyword.
            var keywords = expression.Tokens.OfType<SearchPhraseToken>()
                .Select(x => ArgumentToKeyword(x)).ToList();
            keywords.AddRange(expression.Tokens.OfType<QuotedSearchPhraseToken>()
                .Select(x => ArgumentToSearchPhrase(x)));

            if (keywords.Any())
            {
                if (objectQueryBuilder != null)
                    objectQueryBuilder.Must(Client.Search.ObjectFields.AllText.ContainsAll(keywords.ToArray()));

                if (filesQueryBuilder != null)
                    filesQueryBuilder.Must(Client.Search.FileFields.FileContent.ContainsAll(keywords.ToArray()));
            }

            // Author constraints apply only to the attribute query; the files query ignores them.
            var authorsIds = GetAuthorsIds(expression.Tokens.OfType<AuthorArgumentToken>());
            if (authorsIds.Any() && objectQueryBuilder != null)
            {
                objectQueryBuilder.Must(Client.Search.ObjectFields.CreatorId.BeAnyOf(authorsIds.ToArray()));
            }
            
            // Several date presets are combined with MustAnyOf, so a match inside any one range
            // passes.
            var dates = expression.Tokens.OfType<DateTextArgumentToken>()
                .Select(x => DatesRange.GetRangeFromPreset(x.Value)).ToList();
            if (dates.Any())
            {
                if (objectQueryBuilder != null)
                    objectQueryBuilder.MustAnyOf(dates.Select(x => Client.Search.ObjectFields.CreatedDate.BeInRange(x.FromUtc, x.ToUtc))
                        .ToArray());

                if (filesQueryBuilder != null)
                    filesQueryBuilder.MustAnyOf(
                        dates.Select(x => Client.Search.FileFields.CreatedDate.BeInRange(x.FromUtc, x.ToUtc)).ToArray());
            }

            var attributesQuery = objectQueryBuilder != null ? objectQueryBuilder.ToString() : null;
            // Even when a files builder exists, its query is emitted only for enterprise and while
            // online.
            var filesQuery = filesQueryBuilder != null && _context.GetFeatureService().IsEnterprise && _connectionListener.IsOnline ? filesQueryBuilder.ToString() : null;

            return new SearchRequest(attributesQuery, filesQuery);
        }

        /// <summary>
        /// Only the first mode argument counts; without one, the search targets attributes alone.
        /// </summary>
        private static SearchTarget GetSearchTargets(ISearchExpression expression)
        {
            var searchTarget = (SearchModeArgumentToken) expression.Tokens.FirstOrDefault(x => x is SearchModeArgumentToken);
            return searchTarget != null
                ? searchTarget.SearchTarget
                : SearchTarget.Attributes;
        }

        private Dictionary<string, NPerson> GetPersonsWithUniqueDisplayNames()
        {
            return GetObjectsWithUniqueNames(_context.GetRepository().GetPeople().Select(x => x.Value), x => x.DisplayName, x => x.Login);
        }

        private Dictionary<string, NType> GetTypesWithUniqueDisplayNames()
        {
            return GetObjectsWithUniqueNames(_context.GetRepository().GetTypes().Where(x => IsUserType(x.Value)).Select(x => x.Value), x => x.Title, x => x.Name);
        }

        /// <summary>
        /// Builds a display-name dictionary in input order, so earlier objects get the plainer
        /// names. For three objects titled Doc with ids a, b and c, the keys become Doc, then Doc
        /// (a... wait no: Doc, Doc (b) and Doc (c).
        /// </summary>
        private static Dictionary<string, T> GetObjectsWithUniqueNames<T>(IEnumerable<T> objects, Func<T, string> getDisplayName, Func<T, string> getUniqueId)
        {
            var result = new Dictionary<string, T>();
            foreach (var x in objects)
            {
                var title = getDisplayName(x);
                var uniqueId = getUniqueId(x);
                // A free, non-blank title is used as is. A blank title falls back to the id, and a
                // taken title gets the id appended in parentheses.
                var fullName = !string.IsNullOrWhiteSpace(title) && !result.ContainsKey(title) 
                    ? title 
                    : string.IsNullOrWhiteSpace(title) ? uniqueId : string.Format("{0} ({1})", title, uniqueId).Trim();
              
                // Remaining collisions get a counter. For a name x that is already taken, the loop
                // tries x (2); if that is taken too, it replaces (2) with (3), and so on.
                var index = 2;
                while (result.ContainsKey(fullName))
                {
                    fullName = index == 2
                        ? string.Format("{0} ({1})", fullName, index)
                        : fullName.Replace(string.Format("({0})", index - 1), string.Format("({0})", index));

                    index++;
                }

               
                result.Add(fullName, x);
            }
           
            return result;
        }

        /// <summary>
        /// Returns the matching type objects in token order. Duplicate tokens yield duplicate
        /// entries, and an unknown name throws with a localized message.
        /// </summary>
        private List<NType> GetTypesIds(IEnumerable<TypeArgumentToken> typeArguments)
        {
            var result = new List<NType>();
            var uniqueTypes = GetTypesWithUniqueDisplayNames();
            foreach (var typeArgument in typeArguments)
            {
                if (uniqueTypes.ContainsKey(typeArgument.Value))
                {
                    result.Add(uniqueTypes[typeArgument.Value]);
                }
                else
                {
                    throw new ArgumentException(string.Format(LocalizationResources.NoTypeHasSpecifiedDisplayName, typeArgument.Value));
                }
            }

            return result;
        }

        private string ArgumentToKeyword(IArgumentToken argument)
        {
            // Lucene escaping would turn * and ? into literals, so those two are unescaped to keep
            // wildcards working. For example, a+b* becomes a\+b*.
            var escaped = Lucene.Net.QueryParsers.QueryParser.Escape(argument.Value).Replace("\\*", "*").Replace("\\?", "?");
            var value = string.Format("{0}", escaped);
            return value;
        }

        private string ArgumentToSearchPhrase(IArgumentToken argument)
        {
            // Counts the trailing backslashes; isOdd is true when that count is even. An odd count
            // gets one more backslash so the closing quote is not escaped, for example abc\
            // becomes "abc\\".
            var isOdd = ((argument.Value.Length - argument.Value.TrimEnd(new[] { '\\' }).Length) % 2) == 0;
            return string.Format("\"{0}\"", isOdd ? argument.Value : (argument.Value + "\\"));
        }

        /// <summary>
        /// Only regular, non-service types are offered and accepted as type arguments.
        /// </summary>
        private bool IsUserType(NType type)
        {
            return !type.IsService && type.Kind == TypeKind.Regular;
        }

        /// <summary>
        /// Returns the person ids in token order, and an author name with no unique match throws
        /// ArgumentException.
        /// </summary>
        private List<int> GetAuthorsIds(IEnumerable<AuthorArgumentToken> authorArguments)
        {
            var result = new List<int>();
            var uniquePersons = GetPersonsWithUniqueDisplayNames();
            foreach (var authorArgument in authorArguments)
            {
                if (uniquePersons.ContainsKey(authorArgument.Value))
                {
                    result.Add(uniquePersons[authorArgument.Value].Id);
                }
                else
                {
                    throw new ArgumentException(string.Format(LocalizationResources.NoPersonHasSpecifiedDisplayName, authorArgument.Value));
                }
            }

            return result;
        }
    }
}
