/*
 * Holds the root administrator's login and password attributes, both optional and both defaulting
 * to DEFAULT_PASSWORD. Apart from that default, the password attribute holds the protected base64
 * form that RootAdminConfiguration decodes.
 */
using System.Configuration;

namespace Welletec.Pilot.Server
{
    class RootAdminConfigurationSection : ConfigurationSection
    {
        public const string DEFAULT_PASSWORD = "root";

        [ConfigurationProperty("Login", DefaultValue = DEFAULT_PASSWORD, IsRequired = false)]
        public string Login
        {
            get { return (string)this["Login"]; }
            set { this["Login"] = value; }
        }

        [ConfigurationProperty("Password", DefaultValue = DEFAULT_PASSWORD, IsRequired = false)]
        public string Password // encoded
        {
            get { return (string)this["Password"]; }
            set { this["Password"] = value; }
        }
    }
}
