/*
 * Update step that changes nothing and only lets the updater write the version number given to the
 * constructor.
 */
using System;

namespace Welletec.Pilot.Server.Config.UpdateScripts
{
    class EmptyUpdateScript : ConfigurationUpdateScript
    {
        private readonly int _version;

        public EmptyUpdateScript(int version)
        {
            _version = version;
        }

        public override int Version => _version;

        public override void Update(UpdateParameters updateParams)
        {

        }
    }
}
