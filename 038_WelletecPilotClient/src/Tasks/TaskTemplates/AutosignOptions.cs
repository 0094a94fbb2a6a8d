/*
 * Holds whether a template signs automatically and under which role, with value equality over both
 * fields.
 */
namespace Welletec.Pilot.Client.Tasks.TaskTemplates
{
    public class AutosignOptions
    {
        public bool Autosign { get; set; }
        public string Role { get; set; }

        protected bool Equals(AutosignOptions other)
        {
            // Static string.Equals treats two null roles as equal.
            return Autosign == other.Autosign && string.Equals(Role, other.Role);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((AutosignOptions) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // A null Role hashes as 0; Autosign true hashes as 1, so it contributes 397.
                return (Autosign.GetHashCode()*397) ^ (Role != null ? Role.GetHashCode() : 0);
            }
        }
    }
}
