/*
 * Declares the version 20170323 step, whose work is the SQL text in
 * Queries.DataBase.UpdateScripts.S20170323.
 */
namespace Welletec.Pilot.Server.UpdateScripts
{
    public class S20170323 : DatabaseUpdateScriptSimple
    {
        public override int PragmaToVersion => 20170323;
        protected override string SQL => Queries.DataBase.UpdateScripts.S20170323;
    }
}
