/*
 * Update step for schema version 20170323, built on the simple-script base that takes its work
 * from the SQL property; here that text holds only a line break and no statements.
 */
namespace Welletec.Pilot.Server.UpdateScripts
{
    public class S20170323 : DatabaseUpdateScriptSimple
    {
        public override int PragmaToVersion
        {
            get { return 20170323; }
        }

        #region Overrides of DatabaseUpdateScriptSimple

        protected override string SQL
        {
            get
            {
                return
@"
";
            }
        }

        #endregion
    }
}
