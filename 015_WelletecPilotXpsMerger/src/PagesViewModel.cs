using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Practices.Prism.Commands;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.XpsRender.Merger;

namespace Welletec.Pilot.XpsMerger
{
    /// <summary>
    /// The pages of the file chosen in the merger's file list (PagesView). The zoom is an index into
    /// RenderScales.Scales shared by every page shown; rotation turns the selected source pages by a
    /// quarter, and their copies in the composed document keep it. The commands are made by the
    /// owner (FilesListPreviewModelBase) over ZoomIn, ZoomOut, SetActualSize, RotateRight and
    /// RotateLeft.
    /// </summary>
    public class PagesViewModel : PropertyChangedBase
    {
        private readonly ObservableCollection<IPageInfo> _pages = new ObservableCollection<IPageInfo>();
        private List<IPageInfo> _selectedPages = new List<IPageInfo>();
        private int _selectedScale = RenderScales.ActualSizeScale;

        public ObservableCollection<IPageInfo> Pages
        {
            get { return _pages; }
        }

        public DelegateCommand ZoomInCommand { get; set; }

        public DelegateCommand ZoomOutCommand { get; set; }

        public DelegateCommand SetActualSizeCommand { get; set; }

        public DelegateCommand RotateRightCommand { get; set; }

        public DelegateCommand RotateLeftCommand { get; set; }

        public List<IPageInfo> SelectedPages
        {
            get { return _selectedPages; }
            set
            {
                _selectedPages = value ?? new List<IPageInfo>();
                NotifyOfPropertyChange(nameof(SelectedPages));
                NotifyOfPropertyChange(nameof(HasSelectedPages));
                RotateRightCommand?.RaiseCanExecuteChanged();
                RotateLeftCommand?.RaiseCanExecuteChanged();
            }
        }

        public bool HasSelectedPages
        {
            get { return _selectedPages.Any(); }
        }

        /// <summary>
        /// Index into RenderScales.Scales; every page shown takes it as its own SelectedScale.
        /// </summary>
        public int SelectedScale
        {
            get { return _selectedScale; }
            private set
            {
                _selectedScale = value;
                foreach (var page in _pages)
                {
                    page.SelectedScale = value;
                }
                NotifyOfPropertyChange(nameof(SelectedScale));
                ZoomInCommand?.RaiseCanExecuteChanged();
                ZoomOutCommand?.RaiseCanExecuteChanged();
                SetActualSizeCommand?.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Shows the pages of the file; null (a group or several files chosen) clears the view.
        /// The selection is cleared either way.
        /// </summary>
        public void Show(FileInfo fileInfo)
        {
            _pages.Clear();
            SelectedPages = new List<IPageInfo>();
            if (fileInfo == null)
            {
                return;
            }

            foreach (var page in fileInfo.PageInfos)
            {
                page.SelectedScale = _selectedScale;
                _pages.Add(page);
            }
        }

        public void ZoomIn()
        {
            if (_selectedScale < RenderScales.Scales.Length - 1)
                SelectedScale = _selectedScale + 1;
        }

        public void ZoomOut()
        {
            if (_selectedScale > 0)
                SelectedScale = _selectedScale - 1;
        }

        public void SetActualSize()
        {
            SelectedScale = RenderScales.ActualSizeScale;
        }

        public void RotateRight()
        {
            Rotate(1);
        }

        public void RotateLeft()
        {
            Rotate(-1);
        }

        private void Rotate(int rotation)
        {
            foreach (var page in _selectedPages)
            {
                page.Rotate(rotation);
            }
        }
    }
}
