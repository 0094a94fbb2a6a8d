/*
 * Immutable pair of an object name and the path it was restored to, both set once in the
 * constructor.
 */
using Welletec.Pilot.Core;

namespace Welletec.Pilot.ProjectionsRepository
{
    public sealed class NRestored
    {
        public string ObjectName { get; private set; }
        public string RestorePath { get; private set; }

        public NRestored(string objectName, string restorePath)
        {
            ObjectName = objectName;
            RestorePath = restorePath;
        }
    }
}
