/*
 * Shows an object by id through five overloads. They add a new-tab flag, a version timestamp, or a
 * version with either positional arguments or named string parameters.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.ProjectionsRepository
{
    public interface INavigation
    {
        void ShowObject(Guid objectId);
        void ShowObject(Guid objectId, bool openNewTab);
        void ShowObject(Guid objectId, DateTime version);
        void ShowObject(Guid objectId, DateTime version, object[] args);
        void ShowObject(Guid objectId, DateTime version, Dictionary<string, string> parameters);
    }
}
