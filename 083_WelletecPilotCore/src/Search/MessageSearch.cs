/*
 * Turns a message search request into a Lucene query limited to the requested chats and runs it
 * through the message search index. It returns either one capped result list or cursor-based
 * pages. BuildSearchRequest parses the search string and pairs it with a chat-id terms filter, and
 * both Search overloads use it along with the sort given to the constructor. For paging, the last
 * hit's sort values are encoded into an opaque base64 cursor. That cursor is decoded back into a
 * FieldDoc for the next SearchAfter call.
 */
using Welletec.Pilot.DataClasses;
using Lucene.Net.QueryParsers.Classic;
using Lucene.Net.Queries;
using Lucene.Net.Search;
using Lucene.Net.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Welletec.Pilot.Core.Search
{
    public class MessageSearch : IMessageSearch
    {
        private readonly IMessageSearchIndex _searchIndex;        
        private readonly Sort _sort;
        /// <summary>
        /// Describes a single sort key, DMessage.ServerDate in descending order, so the newest
        /// messages come first.
        /// </summary>
        public static readonly ISortFactory SortFactory = new SimpleFieldsSortFactory(
            new[]
            {
                new DSortDefinition
                {
                    Ascending = false,
                    FieldName = "DMessage.ServerDate"
                }
            }
            );
        
        public MessageSearch(IMessageSearchIndex searchIndex, Sort sort)
        {
            _searchIndex = searchIndex;
            _sort = sort;
        }

        public DMessageSearchResult Search(Guid searchId, int personId, DMessageSearchRequest request)
        {
            var (query, filter) = BuildSearchRequest(request);
            var result = _searchIndex.Search(searchId, personId, query, filter, _sort, request.MaxResults);
            return new DMessageSearchResult {Found = result.ToList(), TotalResults = result.TotalHits};
        }

        public MessageSearchPage Search(DMessageSearchRequest request, string cursor)
        {
            var (query, filter) = BuildSearchRequest(request);
            var (result, last) = _searchIndex.SearchAfter(query, filter, _sort, request.MaxResults, DecodeCursor(cursor));
            // A next cursor is issued only when the page came back full; for example, MaxResults
            // 50 with 37 hits returned means no further page, so the cursor is null.
            var nextCursor = last == null || result.Count != request.MaxResults
                ? null
                : EncodeCursor(last);
            return new MessageSearchPage(result.ToList(), result.TotalHits, nextCursor);
        }

        private static string EncodeCursor(FieldDoc last)
        {
            // Each sort value becomes one line: a BytesRef is written as '+' followed by its UTF-8
            // text, and any other value, null included, as '-'. The lines are joined with newlines
            // before base64 encoding.
            var sortFields = last.Fields.Select(x => x is BytesRef br ? "+" + br.Utf8ToString() : "-");
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(string.Join("\n", sortFields)));
        }

        private FieldDoc DecodeCursor(string cursor)
        {
            if (string.IsNullOrEmpty(cursor))
                return null;

            string[] sortFields;

            try
            {
                sortFields = Encoding.UTF8.GetString(Convert.FromBase64String(cursor)).Split('\n');
            }
            catch (FormatException ex)
            {
                throw new PilotSearchQueryException("Invalid search cursor.", ex);
            }

            // The cursor must carry exactly one line per sort field, each either '-' or starting
            // with '+'; for example, a one-line cursor against a two-field sort is rejected.
            if (sortFields.Length != _sort.GetSort().Length || sortFields.Any(x => x.Length == 0 || (x[0] != '+' && x != "-")))
                throw new PilotSearchQueryException("Invalid search cursor.", null);

            var fields = sortFields.Select(x => x == "-"
                                          ? null
                                          : (object) new BytesRef(x.Substring(1))).ToArray();
            
            // Doc id int.MaxValue makes hits whose sort values tie the cursor's count as already
            // returned, since search-after breaks ties by doc id.
            return new FieldDoc(int.MaxValue, float.NaN, fields);
        }

        public void ClearLastSearchedDocumets(int personId)
        {
            _searchIndex.ClearLastSearchedDocumets(personId);
        }

        private (Query Query, Filter Filter) BuildSearchRequest(DMessageSearchRequest request)
        {
            var booleanQuery = new BooleanQuery();
            // The parsed query is the only MUST clause; the chat restriction goes through the
            // separate filter, not through a clause.
            booleanQuery.Add(Parse(request.SearchString), Occur.MUST);
            var termsFilter = new List<BytesRef>();
            foreach (var chatId in request.ChatIds)
                termsFilter.Add(new BytesRef(chatId.ToString()));

            var filter = new TermsFilter("DMessage.ChatId", termsFilter);

            return (booleanQuery, filter);
        }

        private Query Parse(string searchString)
        {
            // Terms without an explicit field go to DMessage.Text and are analyzed with the
            // index's own analyzer, so query terms match how the text was indexed.
            var parser = new NumericAwareQueryParser(LuceneVersion.LUCENE_48, "DMessage.Text", _searchIndex.Analyzer);
            return parser.Parse(searchString);
        }
    }
}
