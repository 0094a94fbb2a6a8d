/*
 * Supplies the attribute-search entry of the search-server list, reusing the shared base view
 * model and overriding only its texts and rules. It needs no connection step, and its indexing
 * progress comes from server administrator events rather than from polling. Indexing runs the base
 * step and then asks the database context to rebuild the attribute search index.
 */
using System;
using System.Windows;
using Welletec.Pilot.VisualElements.Controls;

namespace Welletec.Pilot.MyAdmin.SearchServer
{
    public class AttrSearchServerViewModel : SearchServerViewModel
    {
        private IServerAdministrator _administrator;

        public AttrSearchServerViewModel(IDatabaseContext databaseContext, IAdminContextOwner adminContext) 
            : base(databaseContext, adminContext)
        {
            // Marked as needing no connection, which matches CanConnect always returning false
            // below.
            State = Tools.AvailabilityState.NoConnectionRequired;
            _administrator = adminContext.Context.ServerAdministrator;
            // The administrator raises this event for every database, so the handler filters by
            // name.
            _administrator.UpdatedIndexingState += UpdatedIndexingState;
        }

        private void UpdatedIndexingState(object sender, IndexingStateEventArgs e)
        {
            // An event for database "B" is ignored while this model is bound to "A"; only a
            // matching name updates IndexedPercent.
            if (_databaseContext.Name == e.DatabaseName)
                IndexedPercent = e.Percent;
        }

        public override string Title
        {
            get { return LocalizationResources.AttrSearchTitle; }
        }

        public override SuperTooltip FeatureSuperTooltip
        {
            get
            {
                return new SuperTooltip
                {
                    Header = LocalizationResources.AttrSearchTitle,
                    Text = LocalizationResources.AttrSearchDescription
                };
            }
        }

        public override SuperTooltip IndexCommandSuperTooltip
        {
            get
            {
                return new SuperTooltip
                {
                    Text = LocalizationResources.AttrSearchHelp
                };
            }
        }

        public override string InternalTitle
        {
            get { return String.Empty; }
        }

        protected override string SearchConnect()
        {
            return "  ";
        }

        protected override bool CanIndex()
        {
            // Unlike draft search, indexing here is gated only by _canIndex and not by connection
            // state.
            return _canIndex;
        }

        protected override void Index()
        {
            base.Index();
            // The base step runs first, then the rebuild is requested.
            _databaseContext.AttrSearchRebuildIndex();
        }

        protected override bool CanConnect()
        {
            return false;
        }
    }
}
