/*
 * Yields a consolidated model part string for an id, with a separate Clean call.
 */
using System;

namespace Welletec.Pilot.BimServer.Process.ObjectCreate
{
    public interface IBimObjectMerger
    {
        string GetConsolidatedModelPart(Guid id);
        void Clean();
    }
}
