/*
 * Supplies the draft-search entry of the search-server list as an enterprise feature built on the
 * shared base view model. Its connected text is built from a semicolon-separated string returned
 * by the database context. Indexing is allowed only while connected and asks the context to update
 * draft search results after the base step.
 */
using System;
using System.Windows;
using Welletec.Pilot.VisualElements.Controls;

namespace Welletec.Pilot.MyAdmin.SearchServer
{
    public class DraftSearchServerViewModel: SearchServerViewModel
    {
        /// <summary>
        /// Used both as InternalTitle and as the first argument of the connected text, so the two
        /// always match.
        /// </summary>
        private const string INTERNAL_TITLE = "Pilot Draft Search";

        public DraftSearchServerViewModel(IDatabaseContext databaseContext, IAdminContextOwner adminContext) 
            : base(databaseContext, adminContext)
        {
        }

        public override string Title
        {
            get { return LocalizationResources.DraftSearchTitle; }
        }

        public override SuperTooltip FeatureSuperTooltip
        {
            get
            {
                return new SuperTooltip
                {
                    Header = LocalizationResources.DraftSearchTitle,
                    Text = LocalizationResources.DraftSearchDescription
                };
            }
        }

        public override SuperTooltip IndexCommandSuperTooltip
        {
            get
            {
                return new SuperTooltip
                {
                    Text = LocalizationResources.DraftSearchHelp
                };
            }
        }

        public override string InternalTitle
        {
            get { return INTERNAL_TITLE; }
        }

        public override bool IsEnterpriseFeature
        {
            get { return true; }
        }

        protected override string SearchConnect()
        {
            var connection = _databaseContext.DraftSearchConnect();
            // A null or empty connection string yields an empty string and skips formatting
            // entirely.
            if (string.IsNullOrEmpty(connection))
                return string.Empty;
            // The string must have at least three parts, and only the first three are used:
            // "a;b;c;d" passes a, b and c to the format string and drops d.
            var connections = connection.Split(';');
            return string.Format(LocalizationResources.ConnectedTextFormatString, INTERNAL_TITLE, connections[0], connections[1], connections[2]);
        }

        protected override bool CanIndex()
        {
            // Both conditions must hold, so a model that is not in the Connected state cannot
            // index even when _canIndex is true.
            return State == Tools.AvailabilityState.Connected && _canIndex;
        }

        protected override void Index()
        {
            base.Index();
            _databaseContext.DraftSearchUpdateResults();
        }

        protected override bool CanConnect()
        {
            // Connecting is allowed in every state except NotSupported.
            return State != Tools.AvailabilityState.NotSupported;
        }
    }
}
