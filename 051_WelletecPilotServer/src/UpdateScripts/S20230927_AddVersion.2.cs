/*
 * Declares the update step to version 20230907. It overrides only the target version, so all
 * behaviour comes from DatabaseUpdateScript.
 */
using System.Data.SQLite;
using Welletec.Pilot.Core.UpdateScripts;
using Welletec.Pilot.Core.UpdateScripts.Tools;
using Welletec.Pilot.DataClasses;


namespace Welletec.Pilot.Server.UpdateScripts
{
    internal class S20230927_AddVersion : DatabaseUpdateScript
    {
        public override int PragmaToVersion => 20230907;
    }
}
