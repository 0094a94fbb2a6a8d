/*
 * Lucene message index offering top-n search per search id and person, and paging through
 * SearchAfter, which returns the last FieldDoc to pass as the next after value. It also takes
 * updates by whole message or by single message fields.
 */
using System;
using System.Threading.Tasks;
using Lucene.Net.Search;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core.Search
{
    public interface IMessageSearchIndex : ISearchIndex
    {
        ISearchResult Search(Guid searchId, int personId, Query query, Filter filter, Sort sort, int n);
        (ISearchResult searchResult, FieldDoc lastDoc) SearchAfter(Query query, Filter filter, Sort sort, int n, FieldDoc after);
        Task UpdateAsync(INMessage message);
        void ClearLastSearchedDocumets(int personId);
        void UpdateSingleMessage(Guid originId, DateTime? originServerDate, Guid chatId, string text);
    }
}
