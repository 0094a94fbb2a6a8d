/*
 * Factories that supply no facsimile services. GetImporter and GetModifier return null, so callers
 * must check for null before using the results. The importer in this file loads nothing, and its
 * LoadAsync returns without raising OnLoaded.
 */
namespace Welletec.Pilot.Client.Xps.Facsimile
{
    using System;
    using Welletec.Pilot.Client.Xps.MultiSelect;
    using Welletec.Pilot.ClientCore;
    using Welletec.Pilot.XpsRender.Facsimile;

    public class PilotCreateFacsimileFactory : IFacsimileFactory
    {
        public PilotCreateFacsimileFactory()
        {
        }

        public IFacsimileImporter GetImporter()
        {
            return null;
        }

        public IFacsimileModifier GetModifier()
        {
            return null;
        }
    }

    public class PilotCreateFacsimileImporter : IFacsimileImporter
    {
        public PilotCreateFacsimileImporter()
        {
        }

        #region Implementation of IFacsimileImporter

        public EventHandler<FacsimileLoadedEventArgs> OnLoaded { get; set; }

        public void LoadAsync()
        {
        }

        #endregion
    }
}
