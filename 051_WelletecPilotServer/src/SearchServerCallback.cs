/*
 * Adapts a closable server callback into a search response channel for one search definition: each
 * result is forwarded with this channel's definition id stamped on it. IsDead becomes true either
 * when the callback raises Closed or when sending throws ClosedCallbackException, so the search
 * side can tell whether results can still be delivered.
 */
using Welletec.Pilot.Core.Search;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Transport;
using System;

namespace Welletec.Pilot.Server;

class SearchServerCallback : ISearchResponseChannel
{
    private readonly Guid _searchDefinitionId;
    private readonly IClosableServerCallback _callback;

    public SearchServerCallback(Guid searchDefinitionId, IClosableServerCallback callback)
    {
        _searchDefinitionId = searchDefinitionId;
        _callback = callback;
        // The handler stays attached until Closed fires, and OnClosed then detaches it.
        _callback.Closed += OnClosed;
    }

    public void UpdateSearchResult(DSearchResult searchResult)
    {
        try
        {
            // Only Found and TotalResults are copied from the incoming result; the definition id
            // always comes from this channel.
            _callback.NotifySearchResult(new DSearchResult
            {
                SearchDefinitionId = _searchDefinitionId,
                Found = searchResult.Found,
                TotalResults = searchResult.TotalResults
            });
        }
        catch (ClosedCallbackException)
        {
            // A send to a closed callback marks the channel dead instead of letting the exception
            // escape.
            IsDead = true;
        }
    }

    public bool IsDead { get; private set; }

    private void OnClosed(object sender, EventArgs e)
    {
        _callback.Closed -= OnClosed;
        IsDead = true;
    }
}
