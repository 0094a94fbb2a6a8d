/*
 * Runs the query with the given id and returns a bool result.
 */
using System;

namespace Welletec.Pilot.SDK.Search
{
    public interface IObjectQueryRunner
    {
        bool Run(Guid id);
    }
}
