/*
 * Pairs the inheritable and non-inheritable access levels of an entry; Summ is their bitwise OR,
 * so any flag set in either part is set in the sum.
 */
namespace Welletec.Pilot.Client.SharingSettings
{
    public class AccessLevelPair
    {
        public AccessLevelPair(Welletec.Pilot.DataClasses.AccessLevel inheritable, Welletec.Pilot.DataClasses.AccessLevel notInheritable)
        {
            this.Inheritable = inheritable;
            this.NotInheritable = notInheritable;
        }

        public Welletec.Pilot.DataClasses.AccessLevel Inheritable { get; }

        public Welletec.Pilot.DataClasses.AccessLevel NotInheritable { get; }

        public Welletec.Pilot.DataClasses.AccessLevel Summ
        {
            get
            {
                return Inheritable | NotInheritable;
            }
        }
    }
}
