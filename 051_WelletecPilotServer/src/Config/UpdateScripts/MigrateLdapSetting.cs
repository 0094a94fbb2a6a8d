/*
 * Configuration update step for version 6. It passes the configuration, its directory, the
 * "//LdapServer" path and the "LdapServer" name to the core MigrateLdapSetting.
 */
using Welletec.Pilot.Server.Core.UpdateScripts.ConfigurationUpdateScripts;

namespace Welletec.Pilot.Server.Config.UpdateScripts
{
    class MigrateLdapSetting : ConfigurationUpdateScript
    {
        public override int Version => 6;

        public override void Update(UpdateParameters updateParams)
        {
            new Core.UpdateScripts.ConfigurationUpdateScripts.MigrateLdapSetting().Update(updateParams.Configuration, updateParams.Directory, "//LdapServer", "LdapServer");
        }
    }
}
