/*
 * A template stage holding an ordered executor list, a task kind and a version.
 */
using System.Collections.Generic;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.Tasks.TaskTemplates
{
    public class Stage
    {
        public Stage()
        {
            Executors = new List<Executor>();
        }

        public List<Executor> Executors { get; set; }

        public TaskKind Kind { get; set; }

        public int Version { get; set; }

        protected bool Equals(Stage other)
        {
            // Only the executor lists are compared, in order; Kind and Version play no part.
            // SequenceEqual throws if either list is null.
            return System.Linq.Enumerable.SequenceEqual<Executor>(Executors, other.Executors);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((Stage) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = 0;

                // Folds executor hashes starting from 0, so an empty list hashes to 0 and a single
                // executor with hash h gives h.
                hashCode = System.Linq.Enumerable.Aggregate(Executors, hashCode, (current, x) => (current * 397) ^ x.GetHashCode());

                return hashCode;
            }
        }
    }
}
