/*
 * Exposes brushes and images from a resource dictionary whose entries InitializeComponent loads
 * from its XAML part. The instance brush properties look up their key in this dictionary on every
 * read. The static image properties either read from the shared Instance or forward to the
 * separate Icons singleton. Each read casts the stored value, so an entry of another type throws
 * InvalidCastException only when that property is read, not at load time.
 */
using System.Windows;
using System.Windows.Media;
using Welletec.Pilot.Theme;
using Icons=Welletec.Pilot.Theme.Icons;


namespace Welletec.Pilot.BimViewer.Controls.Themes
{
    public partial class SharedResources : ResourceDictionary
    {
        public SharedResources()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Built once when the type is first used, so every static image property that reads a key
        /// here shares this one dictionary.
        /// </summary>
        public static SharedResources Instance { get; } = new SharedResources();

        /// <summary>
        /// Nothing is cached, so replacing the dictionary entry at run time changes what the next
        /// read returns.
        /// </summary>
        public SolidColorBrush ChangeKindDeletedColor => (SolidColorBrush)this["ChangeKindDeletedColor"];
        
        public SolidColorBrush ChangeKindAddedColor => (SolidColorBrush)this["ChangeKindAddedColor"];

        public SolidColorBrush ChangeKindModifiedColor => (SolidColorBrush)this["ChangeKindModifiedColor"];

        public SolidColorBrush ChangeKindAttributesModifiedColor => (SolidColorBrush)this["ChangeKindAttributesModifiedColor"];

        public SolidColorBrush CollisionColorFirst => (SolidColorBrush)this["CollisionColorFirst"];

        public SolidColorBrush CollisionColorSecond => (SolidColorBrush)this["CollisionColorSecond"];

        public SolidColorBrush CollisionSolidColor => (SolidColorBrush)this["CollisionSolidColor"];

        public static ImageSource FallIntoListViewIcon => Icons.Instance.FallIntoListViewIcon;
        public static ImageSource WarningIcon => Icons.Instance.WarningIcon;

        public static ImageSource CompletedIcon => Icons.Instance.CompletedIcon;


        public static ImageSource LeftCircledArrowIcon => (ImageSource)Instance["LeftCircledArrowIcon"];
        public static ImageSource ToolbarShowListViewIcon => (ImageSource)Instance["ToolbarShowListViewIcon"];
        public static ImageSource ToolbarHideListViewIcon => Icons.Instance.ToolbarHideListViewIcon;
        public static ImageSource QuestionIcon => (ImageSource)Instance["QuestionIcon"];

        public static ImageSource UpFolderIcon => Icons.Instance.UpFolderIcon;

        public static ImageSource RecycleBin => Icons.Instance.RecycleBinIcon;

        public static ImageSource EditIcon => Icons.Instance.EditIcon;

        public static ImageSource FIcon => Icons.Instance.FileIcon;
        public static ImageSource EIcon => Icons.Instance.EmptyIcon;

        public static ImageSource AddSearchSetExpressionIcon => (ImageSource)Instance["AddSearchSetExpressionIcon"];
        /// <summary>
        /// Both removal icons, here and for groups, read the "DeleteIcon" key, so they return the
        /// same image object.
        /// </summary>
        public static ImageSource RemoveSearchSetExpressionIcon => (ImageSource)Instance["DeleteIcon"];
        public static ImageSource AddSearchSetGroupIcon => (ImageSource)Instance["AddSearchSetGroupIcon"];
        public static ImageSource RemoveSearchSetGroupIcon => (ImageSource)Instance["DeleteIcon"];
    }
}
