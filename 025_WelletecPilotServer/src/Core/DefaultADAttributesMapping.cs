/*
 * Supplies the default directory attribute names that both AD attribute mapping classes copy in
 * their constructors.
 */
namespace Welletec.Pilot.Server.Core
{
    class DefaultADAttributesMapping
    {
        public const string AccountName = "samaccountname";

        public const string FullName = "name";       

        public const string DistinguishedName = "distinguishedName";

        public const string Mail = "mail";

        public const string Phone = "telephoneNumber";

        public const string AccountControl = "userAccountControl";
    }
}
