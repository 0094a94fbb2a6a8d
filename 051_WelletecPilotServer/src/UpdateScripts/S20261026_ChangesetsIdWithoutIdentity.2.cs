/*
 * Declares target schema version 20261026 without overriding any update method.
 */
using Welletec.Pilot.Server.Core.UpdateScripts;

namespace Welletec.Pilot.Server.UpdateScripts;

internal class S20261026_ChangesetsIdWithoutIdentity : DatabaseUpdateScript
{
    public override int PragmaToVersion => 20261026;
}
