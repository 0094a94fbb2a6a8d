using System.Data.SQLite;

namespace Welletec.Pilot.Server.UpdateScripts
{
    /// <summary>
    /// Version-only step: it runs no SQL and just raises the schema version.
    /// </summary>
    class S26112013 : DatabaseUpdateScriptSimple
    {
        public override int PragmaToVersion => 26112013;

        protected override string SQL
        {
            get
            {
                return "";
            }
        }

    }
}
