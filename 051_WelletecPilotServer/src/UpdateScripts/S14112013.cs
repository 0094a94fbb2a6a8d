/*
 * Declares its version number with empty SQL text, so it makes no schema change.
 */
using System.Data.SQLite;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.Server.UpdateScripts
{
    class S14112013 : DatabaseUpdateScriptSimple
    {
        public override int PragmaToVersion => 14112013;

        protected override string SQL => "";
    }
}
