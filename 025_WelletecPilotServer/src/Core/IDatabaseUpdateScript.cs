namespace Welletec.Pilot.Server.Core
{
    public interface IDatabaseUpdateScript
    {
        /// <summary>
        /// The schema version the database reaches once this script has run.
        /// </summary>
        int PragmaToVersion { get; }
    }
}
