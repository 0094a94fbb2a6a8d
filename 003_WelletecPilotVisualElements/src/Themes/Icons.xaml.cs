/*
 * Code-behind for a resource dictionary of icons. Constructing it publishes the instance through
 * the static Instance field and then loads the XAML content. Each property reads one key from the
 * dictionary and casts it to ImageSource, looking it up on every read with no caching here. Some
 * property names differ from their keys, and two properties share a key.
 */
using System.Windows;
using System.Windows.Media;

namespace Welletec.Pilot.VisualElements.Themes
{
    /// <summary>
    /// Interaction logic for Icons.xaml
    /// </summary>
    public partial class Icons : ResourceDictionary
    {
        /// <summary>
        /// Overwritten by every constructor call, so it refers to the dictionary built last and is
        /// null until one is built.
        /// </summary>
        public static Icons Instance;

        public Icons()
        {
            // Set before loading, so Instance already points here while InitializeComponent runs,
            // including when loading fails.
            Instance = this;
            this.InitializeComponent();
        }

       
        /// <summary>
        /// A missing key comes back from the dictionary indexer as null, and the cast passes null
        /// through; a resource of another type throws an InvalidCastException on read.
        /// </summary>
        public ImageSource CreateIcon
        {
            get
            {
                return (ImageSource)this["CreateIcon"];
            }
        }

        public ImageSource DeleteIcon
        {
            get
            {
                return (ImageSource)this["DeleteIcon"];
            }
        }


        public ImageSource AddIcon
        {
            get
            {
                return (ImageSource)this["AddIcon"];
            }
        }

        public ImageSource RemoveIcon
        {
            get
            {
                return (ImageSource)this["RemoveIcon"];
            }
        }


        /// <summary>
        /// Reads the key spelled with the trailing 2, exactly as the property is named.
        /// </summary>
        public ImageSource SmallCloseIcon2
        {
            get
            {
                return (ImageSource)this["SmallCloseIcon2"];
            }
        }

        public ImageSource EditIcon
        {
            get
            {
                return (ImageSource)this["EditIcon"];
            }
        }

        public ImageSource FileIcon
        {
            get
            {
                return (ImageSource)this["FileIcon"];
            }
        }

        public ImageSource FolderIcon
        {
            get
            {
                return (ImageSource)this["FolderIcon"];
            }
        }

        public ImageSource UpArrowIcon
        {
            get
            {
                return (ImageSource)this["UpArrowIcon"];
            }
        }

        public ImageSource DownArrowIcon
        {
            get
            {
                return (ImageSource)this["DownArrowIcon"];
            }
        }

        public ImageSource SaveIcon
        {
            get
            {
                return (ImageSource)this["SaveIcon"];
            }
        }

        public ImageSource CheckIcon
        {
            get
            {
                return (ImageSource)this["CheckIcon"];
            }
        }

        public ImageSource DocumentsIcon
        {
            get
            {
                return (ImageSource) this["DocumentsIcon"];
            }
        }

        public ImageSource TasksIcon
        {
            get
            {
                return (ImageSource) this["TasksIcon"];
            }
        }

        /// <summary>
        /// Uses the toolbar annotations key, the same one AnnotationIcon reads, so both return the
        /// same resource.
        /// </summary>
        public ImageSource MessageIcon
        {
            get
            {
                return (ImageSource)this["ToolbarAnnotationsIcon"];
            }
        }

        /// <summary>
        /// The status icons from here through DraftIcon each read a key equal to their property
        /// name.
        /// </summary>
        public ImageSource AssignedIcon
        {
            get
            {
                return (ImageSource)this["AssignedIcon"];
            }
        }

        public ImageSource InProgressIcon
        {
            get
            {
                return (ImageSource)this["InProgressIcon"];
            }
        }

        public ImageSource RevokedIcon
        {
            get
            {
                return (ImageSource)this["RevokedIcon"];
            }
        }

        public ImageSource OnValidationIcon
        {
            get
            {
                return (ImageSource)this["OnValidationIcon"];
            }
        }

        public ImageSource CompletedIcon
        {
            get
            {
                return (ImageSource)this["CompletedIcon"];
            }
        }

        public ImageSource DraftIcon
        {
            get
            {
                return (ImageSource)this["DraftIcon"];
            }
        }

        public ImageSource TaskDocumentAttachmentIcon
        {
            get
            {
                return (ImageSource)this["TaskDocumentAttachmentIcon"];
            }
        }

        public ImageSource TaskFileAttachmentIcon
        {
            get
            {
                return (ImageSource)this["TaskFileAttachmentIcon"];
            }
        }

        public ImageSource SubscribeIcon
        {
            get
            {
                return (ImageSource)this["SubscribeIcon"];
            }
        }

        public ImageSource UnsubscribeIcon
        {
            get
            {
                return (ImageSource)this["UnsubscribeIcon"];
            }
        }

        public ImageSource ToolbarPrintIcon
        {
            get { return (ImageSource)this["ToolbarPrintIcon"]; }
        }

        public ImageSource ToolbarHideListViewIcon
        {
            get { return (ImageSource)this["ToolbarHideListViewIcon"]; }
        }

        /// <summary>
        /// Reads the fit-page key despite the property name.
        /// </summary>
        public ImageSource FitWidthIcon
        {
            get { return (ImageSource)this["ToolbarFitPageIcon"]; }
        }

        public ImageSource AnnotationIcon
        {
            get { return (ImageSource)this["ToolbarAnnotationsIcon"]; }
        }

        /// <summary>
        /// The key is "OpenIcon", not the property name.
        /// </summary>
        public ImageSource OpenFileIcon
        {
            get { return (ImageSource)this["OpenIcon"]; }
        }

        /// <summary>
        /// Keys compare as exact strings, so this lowercase "screen" and the capitalized one in the
        /// next property must each match the XAML key as written.
        /// </summary>
        public ImageSource FullScreenIcon
        {
            get { return (ImageSource) this["ToolbarFullscreenIcon"]; }
        }

        public ImageSource FullScreenExitIcon
        {
            get { return (ImageSource) this["ToolbarFullScreenExitIcon"]; }
        }

        /// <summary>
        /// The three compare keys have no Icon suffix, unlike most others here.
        /// </summary>
        public ImageSource CompareMode
        {
            get
            {
                return (ImageSource) this["CompareMode"];
            }
        }

        public ImageSource CompareModeAuto
        {
            get
            {
                return (ImageSource)this["CompareModeAuto"]; 
            }
        }

        public ImageSource CompareBrowse
        {
            get
            {
                return (ImageSource)this["CompareBrowse"];
            }
        }

        /// <summary>
        /// The property name drops the Icon suffix but the key keeps it; the same holds for
        /// RightArrow.
        /// </summary>
        public ImageSource LeftArrow
        {
            get
            {
                return (ImageSource) this["LeftArrowIcon"];
            }
        }

        public ImageSource RightArrow
        {
            get
            {
                return (ImageSource) this["RightArrowIcon"];
            }
        }
    }
}
