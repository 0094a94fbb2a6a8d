/*
 * Two scripts that each declare a version number with empty SQL text and make no schema change of
 * their own.
 */
namespace Welletec.Pilot.Server.UpdateScripts
{
    class S20131126 : DatabaseUpdateScriptSimple
    {
        public override int PragmaToVersion => 20131126;

        protected override string SQL => "";
    }

    class S26112013 : DatabaseUpdateScriptSimple
    {
        public override int PragmaToVersion => 26112013;

        protected override string SQL => "";
    }
}
