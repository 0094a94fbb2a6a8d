using System;
using System.IO;
using log4net;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.AutoImport
{
    /// <summary>
    /// The auto-import window's model: the document a tracker or the printer brought in, the folder
    /// the window's object list shows and the item picked in it.
    /// </summary>
    public class AutoimportViewModel : PropertyChangedBase
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(AutoimportViewModel));

        private DocumentInfo _documentInfo;
        private INodeViewModel _currentParent;
        private INodeViewModel _selectedItem;

        public DocumentInfo DocumentInfo
        {
            get => _documentInfo;
            set
            {
                _documentInfo = value;
                NotifyOfPropertyChange(nameof(DocumentInfo));
            }
        }

        public INodeViewModel CurrentParent
        {
            get => _currentParent;
            set
            {
                _currentParent = value;
                NotifyOfPropertyChange(nameof(CurrentParent));
            }
        }

        public INodeViewModel SelectedItem
        {
            get => _selectedItem;
            set
            {
                _selectedItem = value;
                NotifyOfPropertyChange(nameof(SelectedItem));
            }
        }

        /// <summary>
        /// The document to show, or null when there is none or its file can no longer be read (it
        /// may be gone or locked by the time the window would open).
        /// </summary>
        public DocumentInfo PrepareDocument(DocumentInfo document)
        {
            if (document == null)
            {
                return null;
            }

            try
            {
                using (document.GetStream())
                {
                }
                return document;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                Logger.Warn($"Auto import: {document.Name} cannot be read", e);
                return null;
            }
        }

        /// <summary>
        /// Drops the document and the list's folder and selection when the window closes or the
        /// document cannot be shown.
        /// </summary>
        public void Clear()
        {
            DocumentInfo = null;
            CurrentParent = null;
            SelectedItem = null;
        }
    }
}
