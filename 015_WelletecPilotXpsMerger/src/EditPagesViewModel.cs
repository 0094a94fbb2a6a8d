using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using GongSolutions.Wpf.DragDrop;
using Microsoft.Practices.Prism.Commands;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.XpsRender.Merger;

namespace Welletec.Pilot.XpsMerger
{
    /// <summary>
    /// The pages of the document being composed (EditPagesView). Pages come in as copies of source
    /// pages dropped from the file's page list (the source page is then marked copied) or from
    /// MergerViewModelBase's generation; pages of this list dropped on it are moved. After each
    /// change of order the destination numbers are reset (1..n) and DestinationPageNumbersReseted
    /// raised, so the owner can renumber. The zoom is an index into RenderScales.Scales shared by
    /// every page; the commands are made by the owner (EditViewModel).
    /// </summary>
    public class EditPagesViewModel : PropertyChangedBase
    {
        private readonly IMergeSettings _mergeSettings;
        private readonly ObservableCollection<IPageInfo> _pages = new ObservableCollection<IPageInfo>();
        private List<IPageInfo> _selectedPages = new List<IPageInfo>();
        private int _selectedScale = RenderScales.ActualSizeScale;

        public EditPagesViewModel(IMergeSettings mergeSettings)
        {
            _mergeSettings = mergeSettings;
        }

        public event EventHandler OnPageSelected;

        public event EventHandler<RemovedPagesEventArgs> PagesRemoved;

        public event EventHandler DestinationPageNumbersReseted;

        public event EventHandler<GoToPageEventArgs> GoToPageRaised;

        public ObservableCollection<IPageInfo> Pages
        {
            get { return _pages; }
        }

        public DelegateCommand ZoomInCommand { get; set; }

        public DelegateCommand ZoomOutCommand { get; set; }

        public DelegateCommand SetActualSizeCommand { get; set; }

        public DelegateCommand RotateRightCommand { get; set; }

        public DelegateCommand RotateLeftCommand { get; set; }

        public DelegateCommand AddBookmarkCommand { get; set; }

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
                AddBookmarkCommand?.RaiseCanExecuteChanged();
                OnPageSelected?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool HasSelectedPages
        {
            get { return _selectedPages.Any(); }
        }

        /// <summary>
        /// Index into RenderScales.Scales; every page takes it as its own SelectedScale.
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
            foreach (var page in _selectedPages)
            {
                page.Rotate(1);
            }
        }

        public void RotateLeft()
        {
            foreach (var page in _selectedPages)
            {
                page.Rotate(-1);
            }
        }

        /// <summary>
        /// Asks the view to show and select the page (1-based, as the go-to-page box counts).
        /// </summary>
        public void GoToPage(int pageNumber)
        {
            GoToPageRaised?.Invoke(this, new GoToPageEventArgs(pageNumber));
        }

        /// <summary>
        /// Marks which pages carry a number and gives them their composed numbers, after the merge
        /// settings' numeration settings.
        /// </summary>
        public void RefreshNumeration(bool isNumerationEnabled)
        {
            new NumerationSettingsMaster(_mergeSettings.NumerationSettings) { Scale = _selectedScale }
                .UpdatePageNumeration(_pages.ToList(), isNumerationEnabled);
        }

        /// <summary>
        /// Numbers the pages 1..n in their present order.
        /// </summary>
        public void ResetDestinationPageNumbers()
        {
            for (var i = 0; i < _pages.Count; i++)
            {
                _pages[i].DestinationPageNumber = i + 1;
            }
            DestinationPageNumbersReseted?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Takes the selected pages out of the document and tells the owner which ones left.
        /// </summary>
        public void RemoveSelectedPages()
        {
            var removed = _selectedPages.Where(_pages.Contains).ToList();
            if (!removed.Any())
                return;

            foreach (var page in removed)
            {
                _pages.Remove(page);
            }
            SelectedPages = new List<IPageInfo>();
            PagesRemoved?.Invoke(this, new RemovedPagesEventArgs(removed));
            ResetDestinationPageNumbers();
        }

        public void DragOver(IDropInfo dropInfo)
        {
            var pages = GetDraggedPages(dropInfo.Data);
            if (!pages.Any())
            {
                dropInfo.Effects = DragDropEffects.None;
                return;
            }
            dropInfo.Effects = pages.All(_pages.Contains) ? DragDropEffects.Move : DragDropEffects.Copy;
        }

        public void Drop(IDropInfo dropInfo)
        {
            var pages = GetDraggedPages(dropInfo.Data);
            if (!pages.Any())
                return;

            var insertIndex = Math.Max(0, Math.Min(dropInfo.InsertIndex, _pages.Count));
            if (pages.All(_pages.Contains))
            {
                // Pages of this document change places; they keep their order among themselves.
                foreach (var page in pages)
                {
                    var index = _pages.IndexOf(page);
                    if (index < insertIndex)
                        insertIndex--;
                    _pages.RemoveAt(index);
                }
                foreach (var page in pages)
                {
                    _pages.Insert(insertIndex++, page);
                }
            }
            else
            {
                // Source pages come in as copies, so one source page may stand several times.
                foreach (var page in pages)
                {
                    page.Copied = true;
                    var copy = page.Clone();
                    copy.SelectedScale = _selectedScale;
                    _pages.Insert(insertIndex++, copy);
                    page.FileInfo.Update();
                }
            }
            ResetDestinationPageNumbers();
        }

        private static List<IPageInfo> GetDraggedPages(object data)
        {
            var page = data as IPageInfo;
            if (page != null)
                return new List<IPageInfo> { page };

            var items = data as IEnumerable;
            return items == null ? new List<IPageInfo>() : items.OfType<IPageInfo>().ToList();
        }
    }
}
