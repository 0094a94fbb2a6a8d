/*
 * Describes a template's workflow: kind, title, description, ordered stages, auditors,
 * attachments, autosign options and an additional-requests flag. The constructor fills every
 * collection and the options, so a new workflow has no null members. Equality and hashing cover
 * all of these except IsAdditionalRequests.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.Client.Tasks.TaskTemplates
{
    public class Workflow
    {
        public Workflow()
        {
            Stages = new List<Stage>();
            Auditors = new List<Participant>();
            Attachments = new List<Attachment>();
            AutosignOptions = new AutosignOptions();
        }

        public WorkflowKind Kind { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        public List<Stage> Stages { get; set; }

        public List<Participant> Auditors { get; set; }

        public List<Attachment> Attachments { get; set; }

        public AutosignOptions AutosignOptions { get; set; }

        public bool IsAdditionalRequests { get; set; }

        protected bool Equals(Workflow other)
        {
            // Collections are compared in order, so the same stages in a different order are
            // unequal. Because Stage compares only executors, stages that differ just in kind or
            // version still match. Static Equals handles a null AutosignOptions.
            return Kind == other.Kind &&
                   string.Equals(Title, other.Title) &&
                   string.Equals(Description, other.Description) &&
                   System.Linq.Enumerable.SequenceEqual<Stage>(Stages, other.Stages) &&
                   System.Linq.Enumerable.SequenceEqual<Participant>(Auditors, other.Auditors) &&
                   System.Linq.Enumerable.SequenceEqual<Attachment>(Attachments, other.Attachments) &&
                   Equals(AutosignOptions, other.AutosignOptions);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((Workflow) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Starts from the kind and chains with 397 under unchecked; for example, kind 1
                // with a null Title gives 1 * 397 ^ 0 = 397 before Description is mixed in.
                var hashCode = (int)Kind;

                hashCode = (hashCode * 397) ^ (Title != null ? Title.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Description != null ? Description.GetHashCode() : 0);
                // Each element's hash is folded in order, matching the order-sensitive comparison
                // above.
                hashCode = System.Linq.Enumerable.Aggregate(Stages, hashCode, (current, x) => (current * 397) ^ x.GetHashCode());
                hashCode = System.Linq.Enumerable.Aggregate(Auditors, hashCode, (current, x) => (current * 397) ^ x.GetHashCode());
                hashCode = System.Linq.Enumerable.Aggregate(Attachments, hashCode, (current, x) => (current * 397) ^ x.GetHashCode());
                hashCode = (hashCode * 397) ^ (AutosignOptions != null ? AutosignOptions.GetHashCode() : 0);

                return hashCode;
            }
        }
    }
}
