/*
 * A child entry: an object Guid paired with its int type id.
 */
using System;

namespace Welletec.Pilot.SDK.Data
{
    public interface IChild
    {
        Guid ObjectId { get; }
        int TypeId { get; }
    }
}
