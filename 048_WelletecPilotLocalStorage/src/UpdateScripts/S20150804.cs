/*
 * Overrides only Version, leaving Script and PreUpdate to the base.
 */
namespace Welletec.Pilot.LocalStorage.UpdateScripts
{
    class S20150804 : UpdateDatabaseScript
    {
        public override long Version
        {
            get { return 20150804; }
        }
    }
}
