/*
 * Creates the organisationunits table, with an integer primary key id and a data blob per unit.
 */
namespace Welletec.Pilot.Server.UpdateScripts
{
    class S20131127 : DatabaseUpdateScriptSimple
    {
        public override int PragmaToVersion => 20131127;

        protected override string SQL => @"
CREATE TABLE [organisationunits] (
    [id] INTEGER PRIMARY KEY,
    [data] BLOB
);
";
    }
}
