/*
 * Wraps a XAML resource dictionary as one shared instance and exposes two of its templates by key
 * for the card template selectors.
 */
using System.Windows;
using System.Windows.Controls;

namespace Welletec.Pilot.Client.Controls.ObjectCard.Controls
{
    public partial class ClientCardEditorTemplates : ResourceDictionary
    {
        #region Static members

        /// <summary>
        /// Built once, when the class is first used; both template selectors read their templates
        /// from this one object.
        /// </summary>
        internal static readonly ClientCardEditorTemplates Instance = new ClientCardEditorTemplates();

        #endregion

        #region Constructors

        private ClientCardEditorTemplates()
        {
            InitializeComponent();
        }

        #endregion

        #region Properties

        /// <summary>
        /// A missing key gives null from the indexer, and a resource of another type makes the cast
        /// throw when the property is read.
        /// </summary>
        public DataTemplate OrgUnitCaptionTemplate => (DataTemplate)this["OrgUnitCaptionTemplate"];

        public DataTemplate OrgUnitEditTemplate => (DataTemplate)this["OrgUnitEditTemplate"];

        #endregion
    }
}
