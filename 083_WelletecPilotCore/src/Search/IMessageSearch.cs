/*
 * Message search by search id and person, cursor-paged search, and clearing a person's last
 * searched documents.
 */
using System;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core.Search
{
    public interface IMessageSearch
    {
        DMessageSearchResult Search(Guid searchId, int personId, DMessageSearchRequest request);
        MessageSearchPage Search(DMessageSearchRequest request, string cursor);
        void ClearLastSearchedDocumets(int personId);
    }
}
