/*
 * Exposes the card editor's XAML resource dictionary as typed DataTemplate properties. Because the
 * constructor is private and Instance is static, the XAML is parsed once, on first use of the
 * class. Every selector then shares the same template objects. Each property looks its key up on
 * every read and casts the result. For a key absent from the dictionary the indexer gives null, so
 * the property returns null. A resource of another type fails the cast.
 */
using System.Windows;

namespace Welletec.Pilot.Client.ObjectCard
{
    /// <summary>
    /// The object card's field editor and caption templates, as the card's template selectors
    /// (CardEditorTemplateSelector, CardCaptionTemplateSelector) hand them out by attribute type.
    /// </summary>
    public partial class CardEditorTemplates : ResourceDictionary
    {
        /// <summary>
        /// One shared instance, so the dictionary is loaded only once.
        /// </summary>
        internal static readonly CardEditorTemplates Instance = new CardEditorTemplates();

        /// <summary>
        /// Private so that Instance stays the only copy; InitializeComponent loads the XAML that
        /// belongs to this class.
        /// </summary>
        private CardEditorTemplates()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each key string must match its x:Key in the XAML exactly; here the key always equals the
        /// property name.
        /// </summary>
        public DataTemplate DefaultAttributeCaptionTemplate => (DataTemplate)this["DefaultAttributeCaptionTemplate"];

        public DataTemplate OrgUnitCaptionTemplate => (DataTemplate)this["OrgUnitCaptionTemplate"];

        public DataTemplate StringEditTemplate => (DataTemplate)this["StringEditTemplate"];

        public DataTemplate LongEditTemplate => (DataTemplate)this["LongEditTemplate"];

        public DataTemplate DoubleEditTemplate => (DataTemplate)this["DoubleEditTemplate"];

        public DataTemplate DecimalEditTemplate => (DataTemplate)this["DecimalEditTemplate"];

        public DataTemplate DateEditTemplate => (DataTemplate)this["DateEditTemplate"];

        public DataTemplate ExtendedDateEditTemplate => (DataTemplate)this["ExtendedDateEditTemplate"];

        public DataTemplate AssignedNumeratorTemplate => (DataTemplate)this["AssignedNumeratorTemplate"];

        public DataTemplate PreviewNumeratorTemplate => (DataTemplate)this["PreviewNumeratorTemplate"];

        public DataTemplate ReferenceBookComboBoxEditTemplate => (DataTemplate)this["ReferenceBookComboBoxEditTemplate"];

        public DataTemplate ReferenceBookComboBoxEnumEditTemplate => (DataTemplate)this["ReferenceBookComboBoxEnumEditTemplate"];

        public DataTemplate ReferenceBookComboBoxOrgUnitEditTemplate => (DataTemplate)this["ReferenceBookComboBoxOrgUnitEditTemplate"];

        public DataTemplate ReferenceBookComboBoxTypeEditTemplate => (DataTemplate)this["ReferenceBookComboBoxTypeEditTemplate"];

        public DataTemplate ReferenceBookDialogEditTemplate => (DataTemplate)this["ReferenceBookDialogEditTemplate"];

        public DataTemplate UserStateEditTemplate => (DataTemplate)this["UserStateEditTemplate"];

        public DataTemplate OrgUnitEditTemplate => (DataTemplate)this["OrgUnitEditTemplate"];
    }
}
