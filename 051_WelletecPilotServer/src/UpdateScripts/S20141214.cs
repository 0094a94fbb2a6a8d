/*
 * Declares a version number with empty SQL text and no schema change.
 */
namespace Welletec.Pilot.Server.UpdateScripts
{
    class S20141214 : DatabaseUpdateScriptSimple
    {
        public override int PragmaToVersion => 20141214;

        protected override string SQL => "";
    }
}
