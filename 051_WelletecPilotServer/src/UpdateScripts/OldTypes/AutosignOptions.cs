/*
 * Gives autosign settings value equality over Autosign and Role, requiring the same runtime type,
 * with hashes that stay consistent when Role is null.
 */
using System;

namespace Welletec.Pilot.Server.UpdateScripts.OldTypes
{
    [Serializable]
    public class AutosignOptions
    {
        public bool Autosign { get; set; }
        public string Role { get; set; }

        protected bool Equals(AutosignOptions other)
        {
            // The static string.Equals treats two null roles as equal and never throws on null.
            return Autosign == other.Autosign && string.Equals(Role, other.Role);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((AutosignOptions)obj);
        }

        public override int GetHashCode()
        {
            // bool.GetHashCode is 1 for true and 0 for false, so Autosign true with a null Role
            // hashes to 397.
            return (Autosign.GetHashCode() * 397) ^ (Role != null ? Role.GetHashCode() : 0);
        }
    }
}
