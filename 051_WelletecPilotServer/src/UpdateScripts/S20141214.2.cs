using System.Data.SQLite;

namespace Welletec.Pilot.Server.UpdateScripts
{
    /// <summary>
    /// Version-only step: it runs no SQL and just raises the schema version.
    /// </summary>
    class S20141214 : DatabaseUpdateScriptSimple
    {
        public override int PragmaToVersion
        {
            get { return 20141214; }
        }

        protected override string SQL
        {
            get
            {
                var result = "";
                return result;
            }
        }

    }
}
