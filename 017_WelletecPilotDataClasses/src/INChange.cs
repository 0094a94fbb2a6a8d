/*
 * One change pairing Old and New INObject states with a history item id.
 */
using System;

namespace Welletec.Pilot.DataClasses
{
    public interface INChange : IProvideDto<DChange>, IClonableTo<DChange>
    {
        INObject Old { get; }

        INObject New { get; }

        Guid HistoryItemId { get; }
    }
}
