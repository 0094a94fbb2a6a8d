using System;
using System.Linq;

namespace Welletec.Pilot.DataModifier.NextTasks
{
    /// <summary>
    /// Task modifier that sends the collected task, workflow and stage changes to its backend as
    /// one changeset.
    /// </summary>
    public class TaskModifier : TaskModifierBase, INextTaskModifier
    {
        private readonly IBackend _backend;

        public TaskModifier(IBackend backend) : base(backend)
        {
            _backend = backend;
        }

        /// <summary>
        /// An empty batch is refused instead of being sent as an empty commit. The builders are
        /// dropped after a successful send, so the modifier can prepare the next batch; if the
        /// backend throws, they are kept.
        /// </summary>
        public Guid Apply()
        {
            var changes = Changes.Values.ToList();
            if (!changes.Any())
                throw new InvalidOperationException("There are no changes to apply");

            var changesetId = _backend.Apply(changes);
            Builders.Clear();
            return changesetId;
        }
    }
}
