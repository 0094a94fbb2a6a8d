/*
 * Declares version 20261026 and overrides no update step of the base class.
 */
namespace Welletec.Pilot.Server.UpdateScripts
{
    internal class S20261026_ChangesetsIdWithoutIdentity : DatabaseUpdateScript
    {
        public override int PragmaToVersion => 20261026;
    }
}
