/*
 * Identifies a workflow stage by Guid and gives its int Order, which
 * IStageChangeBuilder.SetStageOrder sets.
 */
using System;

namespace Welletec.Pilot.SDK
{
    public interface IStageObject
    {
        Guid Id { get; }
        int Order { get; }
    }
}
