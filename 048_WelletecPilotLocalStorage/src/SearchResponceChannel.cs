/*
 * Forwards each search result to a data-provider listener, paired with the Guid fixed at
 * construction.
 */
using Welletec.Pilot.Core;
using Welletec.Pilot.Core.Search;
using System;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage
{
    class SearchResponceChannel : ISearchResponseChannel
    {
        private readonly IDataProviderListener _listener;
        private readonly Guid _id;
        public SearchResponceChannel(IDataProviderListener listener, Guid id)
        {
            _listener = listener;
            _id = id;
        }

        /// <summary>
        /// Dead only when built with a null listener, since the readonly field never changes
        /// afterwards.
        /// </summary>
        public bool IsDead
        {
            get { return _listener == null; }
        }

        public void UpdateSearchResult(DSearchResult searchResult)
        {
            // Copies only Found and TotalResults into the new result, together with this channel's
            // id.
            _listener.UpdateLocalSearchResult(NSearchResult.Create(_id, searchResult.Found, searchResult.TotalResults));
        }
    }
}
