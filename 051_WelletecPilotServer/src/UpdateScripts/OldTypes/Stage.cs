/*
 * Models a stage as an ordered list of executors plus a kind and a version. Equality and hashing
 * look only at the executor list, compared element by element in order, so stages that differ only
 * in Kind or Version count as equal.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.Server.UpdateScripts.OldTypes
{
    public class Stage
    {
        public Stage()
        {
            // The list is created here so that Equals and GetHashCode can enumerate Executors on a
            // new stage without a null check.
            Executors = new List<Executor>();
        }

        public List<Executor> Executors { get; set; }
        public TaskKind Kind { get; set; }
        public int Version { get; set; }

        protected bool Equals(Stage other)
        {
            // SequenceEqual is order-sensitive: the same executors in a different order make the
            // stages unequal.
            return Executors.SequenceEqual(other.Executors);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((Stage)obj);
        }

        public override int GetHashCode()
        {
            var hashCode = 0;
            // The * operator binds tighter than ^, so each step computes (current * 397) ^ hash.
            // An empty list gives 0, and a single executor gives exactly that executor's hash.
            hashCode = Executors.Aggregate(hashCode, (current, x) => current * 397 ^ x.GetHashCode());
            return hashCode;
        }
    }
}
