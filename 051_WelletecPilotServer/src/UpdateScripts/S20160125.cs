/*
 * Adds a counters table keyed by a unique text name, with one blob of data per name.
 */
namespace Welletec.Pilot.Server.UpdateScripts
{
    internal class S20160125 : DatabaseUpdateScriptSimple
    {
        public override int PragmaToVersion => 20150125;

        protected override string SQL => @"
CREATE TABLE [counters] (
    [name] TEXT PRIMARY KEY,
    [data] BLOB
);
";
    }
}
