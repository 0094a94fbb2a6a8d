using System.Data.SQLite;

namespace Welletec.Pilot.Server.UpdateScripts
{
    /// <summary>
    /// Version-only step: it runs no SQL and just raises the schema version.
    /// </summary>
    class S20131126 : DatabaseUpdateScriptSimple
    {
        public override int PragmaToVersion => 20131126;

        protected override string SQL
        {
            get
            {
                return "";
            }
        }

    }
}
