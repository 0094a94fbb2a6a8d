/*
 * Declares the update step to version 20231122. It overrides only the target version, leaving all
 * behaviour to DatabaseUpdateScript.
 */
using System.Data.SQLite;
using Welletec.Pilot.Core.UpdateScripts;
using Welletec.Pilot.Core.UpdateScripts.Tools;
using Welletec.Pilot.DataClasses;


namespace Welletec.Pilot.Server.UpdateScripts
{
    internal class S20231122_RemoveJournalConstraint : DatabaseUpdateScript
    {
        public override int PragmaToVersion => 20231122;
    }
}
