/*
 * Defines a tree of mutable data classes: a Workflow holds stages, auditors, attachments and
 * autosign options, and each Stage holds Executor entries. Every class overrides Equals and
 * GetHashCode so whole trees compare by value. The public Equals(object) rejects null, returns
 * true for the same reference, requires the exact same runtime type and then hands off to a
 * protected typed Equals. List members are compared with SequenceEqual, so element order counts.
 * Lists are hashed by folding each element into the running value with multiply-by-397 and XOR
 * inside unchecked, so overflow wraps instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.Server.UpdateScripts.OldTypes
{
    public class Workflow
    {
        /// <summary>
        /// The constructor fills every list and the options object so Equals and GetHashCode can
        /// walk them directly; a list set to null through its setter makes SequenceEqual or
        /// Aggregate throw.
        /// </summary>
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

        protected bool Equals(Workflow other) {
			// AutosignOptions goes through the static object.Equals, which accepts null on either
			// side, while the three lists must be non-null and match element by element in the
			// same order.
			return Kind == other.Kind && string.Equals(Title, other.Title) && string.Equals(Description, other.Description) && Stages.SequenceEqual(other.Stages) && Auditors.SequenceEqual(other.Auditors) && Attachments.SequenceEqual(other.Attachments) && Equals(AutosignOptions, other.AutosignOptions) && IsAdditionalRequests.Equals(other.IsAdditionalRequests);
		}

	    public override bool Equals(object obj)
	    {
		    if (obj is null)
			    return false;
		    if (ReferenceEquals(this, obj))
			    return true;
		    if (obj.GetType() != GetType())
			    return false;
		    return Equals((Workflow) obj);
	    }

	    public override int GetHashCode() {
			unchecked {
				// Seeds the hash with the enum's numeric value; for example Kind 2 with a null
				// Title gives 2*397 ^ 0 = 794 before Description is mixed in.
				var hashCode = (int) Kind;
				hashCode = (hashCode*397) ^ (Title != null ? Title.GetHashCode() : 0);
				hashCode = (hashCode*397) ^ (Description != null ? Description.GetHashCode() : 0);
				hashCode = Stages.Aggregate(hashCode, (current, x) => current*397 ^ x.GetHashCode());
				hashCode = Auditors.Aggregate(hashCode, (current, x) => current*397 ^ x.GetHashCode());
				hashCode = Attachments.Aggregate(hashCode, (current, x) => current*397 ^ x.GetHashCode());
				hashCode = (hashCode*397) ^ (AutosignOptions != null ? AutosignOptions.GetHashCode() : 0);
				hashCode = (hashCode*397) ^ IsAdditionalRequests.GetHashCode();
				return hashCode;
			}
		}
    }

    public class Stage
    {
        public Stage()
        {
            Executors = new List<Executor>();
        }

        public List<Executor> Executors { get; set; }
        public TaskKind Kind { get; set; }
        public int Version { get; set; }

        protected bool Equals(Stage other) {
			// Only Executors decide equality; Kind and Version are not compared, so stages that
			// differ only there are equal and hash alike.
			return Executors.SequenceEqual(other.Executors);
		}

		public override bool Equals(object obj) {
			if (ReferenceEquals(null, obj)) return false;
			if (ReferenceEquals(this, obj)) return true;
			if (obj.GetType() != GetType()) return false;
			return Equals((Stage) obj);
		}

		public override int GetHashCode() {
			unchecked {
				// Starting from zero means a stage with no executors hashes to 0.
				var hashCode = 0;
				hashCode = Executors.Aggregate(hashCode, (current, x) => current*397 ^ x.GetHashCode());
				return hashCode;
			}
		}
    }

    public class Executor : Participant
    {
        public string Role { get; set; }
        public bool IsDeadlineSet { get; set; }
        public int DeadlineDays { get; set; }
        public DateTime DeadlineTime { get; set; }
	    public bool IsRelativeDeadline { get; set; }

		protected bool Equals(Executor other) {
			// Adds the role and all four deadline fields to the comparison done by base.Equals.
			return base.Equals(other) && string.Equals(Role, other.Role) && IsDeadlineSet == other.IsDeadlineSet && DeadlineDays == other.DeadlineDays && DeadlineTime.Equals(other.DeadlineTime) && IsRelativeDeadline.Equals(other.IsRelativeDeadline);
		}

	    public override bool Equals(object obj)
	    {
		    if (ReferenceEquals(null, obj)) return false;
		    if (ReferenceEquals(this, obj)) return true;
		    if (obj.GetType() != GetType()) return false;
		    return Equals((Executor) obj);
	    }

		public override int GetHashCode() {
			unchecked {
				// IsRelativeDeadline is not mixed in, so executors equal under Equals still hash
				// equal; ones differing only in that flag simply share a hash.
				return ((((base.GetHashCode()*397) ^ (Role != null ? Role.GetHashCode() : 0))*397 ^ IsDeadlineSet.GetHashCode())*397 ^ DeadlineDays)*397 ^ DeadlineTime.GetHashCode();
			}
		}
    }

    public class Attachment
    {
        public AttachmentSource Source { get; set; }
        public Guid Id { get; set; }

		protected bool Equals(Attachment other) {
			return Source == other.Source && Id.Equals(other.Id);
		}

		public override bool Equals(object obj) {
			if (ReferenceEquals(null, obj)) return false;
			if (ReferenceEquals(this, obj)) return true;
			if (obj.GetType() != GetType()) return false;
			return Equals((Attachment) obj);
		}

		public override int GetHashCode() {
			unchecked {
				return ((int) Source*397) ^ Id.GetHashCode();
			}
		}
    }

    /// <summary>
    /// String comparison of Role is ordinal through string.Equals, and a null Role hashes as 0.
    /// </summary>
    [Serializable]
    public class AutosignOptions
    {
        public bool Autosign { get; set; }
        public string Role { get; set; }

        protected bool Equals(AutosignOptions other) {
			return Autosign == other.Autosign && string.Equals(Role, other.Role);
		}

		public override bool Equals(object obj) {
			if (ReferenceEquals(null, obj)) return false;
			if (ReferenceEquals(this, obj)) return true;
			if (obj.GetType() != GetType()) return false;
			return Equals((AutosignOptions) obj);
		}

		public override int GetHashCode() {
			unchecked {
				return (Autosign.GetHashCode()*397) ^ (Role != null ? Role.GetHashCode() : 0);
			}
		}
    }
}
