/*
 * Forwards search results for one search definition to a client callback and records whether that
 * client is gone. IsDead becomes true when the callback raises Closed or when sending throws
 * ClosedCallbackException, and it never turns back to false.
 */
using Welletec.Pilot.Core.Search;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Transport;
using System;

namespace Welletec.Pilot.Server
{
    internal class SearchServerCallback : ISearchResponseChannel
    {
        private readonly Guid _searchDefinitionId;
        private readonly IClosableServerCallback _callback;

        public bool IsDead { get; private set; }

        public SearchServerCallback(Guid searchDefinitionId, IClosableServerCallback callback)
        {
            _searchDefinitionId = searchDefinitionId;
            _callback = callback;
            _callback.Closed += OnClosed;
        }

        public void UpdateSearchResult(DSearchResult searchResult)
        {
            try
            {
                // Only Found and TotalResults are copied. The definition id is always this
                // channel's, whatever the incoming result carries.
                _callback.NotifySearchResult(new DSearchResult
                {
                    SearchDefinitionId = _searchDefinitionId,
                    Found = searchResult.Found,
                    TotalResults = searchResult.TotalResults
                });
            }
            catch (ClosedCallbackException)
            {
                IsDead = true;
            }
        }

        private void OnClosed(object sender, EventArgs e)
        {
            // Unsubscribing means the closed callback no longer holds a reference to this channel.
            _callback.Closed -= OnClosed;
            IsDead = true;
        }
    }
}
