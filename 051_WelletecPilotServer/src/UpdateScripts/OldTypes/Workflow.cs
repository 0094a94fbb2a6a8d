/*
 * Models a workflow with its kind, texts, stages, auditors, attachments and autosign settings,
 * compared by value. The constructor fills every collection and the options object, so a new
 * instance can be compared and hashed at once. Equals requires the same runtime type and checks
 * all eight properties, with each list compared element by element in order. GetHashCode seeds
 * from Kind and folds in the strings, each list's elements, the options and the flag, using the
 * same multiply-by-397 and XOR step as the nested types. Equal workflows get equal hashes because
 * every part of the hash also takes part in Equals.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.Server.UpdateScripts.OldTypes
{
    public class Workflow
    {
        public Workflow()
        {
            Stages = new List<Stage>();
            Auditors = new List<Participant>();
            Attachments = new List<Attachment>();
            AutosignOptions = new AutosignOptions();

            IsAdditionalRequests = false;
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
            // The two-argument Equals resolves to the static object.Equals, which returns true
            // when both options objects are null and otherwise calls AutosignOptions' own Equals.
            return Kind == other.Kind && string.Equals(Title, other.Title) && string.Equals(Description, other.Description) && Stages.SequenceEqual(other.Stages) && Auditors.SequenceEqual(other.Auditors) && Attachments.SequenceEqual(other.Attachments) && Equals(AutosignOptions, other.AutosignOptions) && IsAdditionalRequests.Equals(other.IsAdditionalRequests);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((Workflow)obj);
        }

        public override int GetHashCode()
        {
            // With the default enum value 0, null strings, empty lists, default options and a
            // false flag, every step XORs 0 into 0 * 397, so a freshly constructed Workflow hashes
            // to 0.
            var hashCode = (int)Kind;
            hashCode = (hashCode * 397) ^ (Title != null ? Title.GetHashCode() : 0);
            hashCode = (hashCode * 397) ^ (Description != null ? Description.GetHashCode() : 0);
            // Each element is folded in separately rather than hashing the list object, so two
            // distinct lists with equal elements in the same order give the same hash.
            hashCode = Stages.Aggregate(hashCode, (current, x) => current * 397 ^ x.GetHashCode());
            hashCode = Auditors.Aggregate(hashCode, (current, x) => current * 397 ^ x.GetHashCode());
            hashCode = Attachments.Aggregate(hashCode, (current, x) => current * 397 ^ x.GetHashCode());
            hashCode = (hashCode * 397) ^ (AutosignOptions != null ? AutosignOptions.GetHashCode() : 0);
            hashCode = (hashCode * 397) ^ IsAdditionalRequests.GetHashCode();
            return hashCode;
        }
    }
}
