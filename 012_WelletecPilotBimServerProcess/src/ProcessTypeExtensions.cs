/*
 * Maps change types to process types and process types to server operation kinds, and decides from
 * snapshot history whether a file change is a create or an update. Each switch throws
 * ArgumentOutOfRangeException for any value it does not list.
 */
using Welletec.Pilot.BimConverters.Core.ServerOperations;
using System;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.BimServer.Process
{
    internal static class ProcessTypeExtensions
    {
        public static ProcessType ToProcessType(this ChangeType changeType)
        {
            switch (changeType)
            {
                case ChangeType.Create: return ProcessType.Create;
                // Delete maps to Update; Update and other change types throw.
                case ChangeType.Delete: return ProcessType.Update;
                    
                default:
                    throw new ArgumentOutOfRangeException(nameof(changeType), changeType, null);
            }
        }

        public static ServerOperationKind ToServerOperationKind(this ProcessType processType)
        {
            switch (processType)
            {
                // Every process type listed here has its own operation kind; unlisted values fall
                // to the default and throw.
                case ProcessType.Create: return ServerOperationKind.CreateBimModel;
                case ProcessType.Update: return ServerOperationKind.UpdateBimModel;
                case ProcessType.Rebuild: return ServerOperationKind.RebuildBimModel;
                case ProcessType.CollisionsDetection: return ServerOperationKind.CollisionsDetection;
                case ProcessType.BimModelCheck: return ServerOperationKind.BimModelCheck;
                case ProcessType.UpdateMetadata: return ServerOperationKind.UpdateMetadata;
                default:
                    throw new ArgumentOutOfRangeException(nameof(processType), processType, null);
            }
        }


        public static ProcessType GetTypeOfChange(this DChange change)
        {
            // No old object means the file is new.
            if (change.Old == null)
                return ProcessType.Create;

            // An old object with as many or more previous snapshots counts as Create: old 2 and
            // new 3 gives Update, while old 3 and new 3 gives Create.
            if (change.Old.PreviousFileSnapshots.Count >= change.New.PreviousFileSnapshots.Count)
                return ProcessType.Create;

            return ProcessType.Update;
        }
    }
}
