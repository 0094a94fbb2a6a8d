/*
 * Records one person's before and after state and, optionally, an encrypted new password.
 */
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    public class DPersonChangeData
    {
        public DPersonChangeData()
        {
        }

        public DPersonChangeData(DPerson old, DPerson @new)
        {
            Old = old;
            New = @new;
        }

        /// <summary>
        /// Chains to the two-argument constructor, then sets IsPasswordChanged to true for any
        /// password value, even null. The other constructors leave the flag false and the password
        /// null.
        /// </summary>
        public DPersonChangeData(DPerson old, DPerson @new, string newPasswordEncrypted) : this(old, @new)
        {
            NewPasswordEncrypted = newPasswordEncrypted;
            IsPasswordChanged = true;
        }
        
        [ProtoMember(1)]
        public DPerson Old { get; }

        [ProtoMember(2)]
        public DPerson New { get; }

        [ProtoMember(3)]
        public string NewPasswordEncrypted { get; }

        [ProtoMember(4)]
        public bool IsPasswordChanged { get; }
    }
}
