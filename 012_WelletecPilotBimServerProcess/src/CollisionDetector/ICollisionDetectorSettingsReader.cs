/*
 * Reads collision detection parameters for one journal by its id.
 */
using System;
using Welletec.Pilot.BimUtils;

namespace Welletec.Pilot.BimServer.Process.CollisionDetector
{
    internal interface ICollisionDetectorSettingsReader
    {
        CollisionDetectorParams ReadSettings(Guid journalId);
    }
}
