/*
 * Creates a settings table holding one BLOB value per unique text key, run through the simple
 * SQL-script base.
 */
namespace Welletec.Pilot.Server.UpdateScripts
{
    internal class S20151123 : DatabaseUpdateScriptSimple
    {
        public override int PragmaToVersion => 20151123;

        protected override string SQL => @"
CREATE TABLE [settings] (
    [key] TEXT PRIMARY KEY,
    [data] BLOB
);
";
    }
}
