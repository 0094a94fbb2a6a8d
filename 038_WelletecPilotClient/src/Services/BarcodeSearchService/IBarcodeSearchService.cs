/*
 * Gets and sets a version pair of nullable long and nullable short per object, keyed by object
 * Guid.
 */
using System;

namespace Welletec.Pilot.Client.Services.BarcodeSearchService
{
    public interface IBarcodeSearchService
    {
        Tuple<long?, short?> GetSearchSelectedVersion(Guid objectId);
        void SetSearchSelectedVersion(Guid objectId, Tuple<long?, short?> version);
    }
}
