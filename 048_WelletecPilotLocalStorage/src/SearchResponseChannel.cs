/*
 * Forwards local search results to a data provider listener. Each result is restamped with this
 * channel's search definition id, and only Found and TotalResults are copied.
 */
using System;
using Welletec.Pilot.Core.Search;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage
{
    class SearchResponseChannel: ISearchResponseChannel
    {
        private readonly IDataProviderListener _listener;
        private readonly Guid _id;

        public SearchResponseChannel(IDataProviderListener listener, Guid id)
        {
            _listener = listener;
            _id = id;
        }

        public bool IsDead
        {
            // The channel counts as dead only when it was built with a null listener; nothing in
            // this class clears the field later.
            get { return _listener == null; }
        }

        public void UpdateSearchResult(DSearchResult searchResult)
        {
            _listener.UpdateLocalSearchResult(
                new DSearchResult
                {
                    SearchDefinitionId = _id,
                    Found = searchResult.Found,
                    TotalResults = searchResult.TotalResults 
                });
        }
    }
}
