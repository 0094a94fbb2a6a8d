namespace Welletec.Pilot.DataClasses
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Ids of the system user states that every database holds: "none" (no state set yet) and
    /// "revoked" (a revoked task). The values are fixed and never change, since they are stored in
    /// objects, files and search queries: none is 3f9a1c52-6d1e-4b0a-9c57-0a1e5c2b7d01 and revoked
    /// is 3f9a1c52-6d1e-4b0a-9c57-0a1e5c2b7d02. Neither is Guid.Empty, so an unset Guid is not
    /// taken for a state. A task's "none" state is the same system state.
    /// </summary>
    public static class SystemStates
    {
        public static readonly Guid NONE_STATE_ID = new Guid("3f9a1c52-6d1e-4b0a-9c57-0a1e5c2b7d01");

        public static readonly Guid TASK_REVOKED_STATE_ID = new Guid("3f9a1c52-6d1e-4b0a-9c57-0a1e5c2b7d02");

        public static readonly Guid TASK_NONE_STATE_ID = NONE_STATE_ID;

        /// <summary>
        /// Every system state id. An imported state with one of these ids keeps it.
        /// </summary>
        public static readonly IReadOnlySet<Guid> AllStates = new HashSet<Guid> { NONE_STATE_ID, TASK_REVOKED_STATE_ID };
    }
}
