/*
 * Settings read by database logic: a creator-check flag and the event kinds excluded from user
 * action logging.
 */
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server
{
    public interface IDatabaseLogicConfiguration
    {
        bool CheckChangeCreator { get; }
        HashSet<EventKind> IgnoreUserActionsLogging { get; }
    }
}
