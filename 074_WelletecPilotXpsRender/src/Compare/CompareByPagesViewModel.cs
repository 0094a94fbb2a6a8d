/*
 * Backs the by-pages comparison toolbar: the user types left and right page ranges, and
 * SubmitRange turns them into page arrays. Each range setter raises the command's
 * CanExecuteChanged, so the button follows the input and the Errors dictionary. On submit, both
 * strings are parsed against their maximum page counts, and the arrays are raised together with
 * the raw text. Visibility of the active and inactive toolbars is kept in flags for binding.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.XpsRender.Printer.Common;
using Welletec.Pilot.XpsRender.Properties;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.XpsRender.Compare
{
    public class CompareByPagesViewModel : PropertyChangedBase, IValidationErrorsHandler
    {
        private bool _isToolBarVisible;
        private bool _isInactiveToolBarVisible;
        private string _leftRange;
        private string _rightRange;
        private int _leftMaxPage;
        private int _rightMaxPage;
        /// <summary>
        /// Label of the inactive toolbar. It starts as the plain mode title and is extended with
        /// the ranges by SetTextForEmptyToolbar.
        /// </summary>
        private string _textForEmptyToolBar = Resources.ComparePagesMode;

        public CompareByPagesViewModel()
        {
            Errors = new Dictionary<object, IList<string>>();
            InitCommands();
            IsToolBarVisible = false;
        }
        
        public void SetTextForEmptyToolbar(string leftRangeText, string rightRangeText)
        {
            // The label changes only while the inactive toolbar is visible; calls made at other
            // times are ignored.
            if (_isInactiveToolBarVisible)
            {
                _textForEmptyToolBar = Resources.ComparePagesMode + " " + leftRangeText + " " + Resources.With + " " + rightRangeText;
                NotifyOfPropertyChange(nameof(TextForEmptyToolbar));
            }
        }

        public string TextForEmptyToolbar => _textForEmptyToolBar;
        
        public string LeftRange
        {
            get => _leftRange;
            set
            {
                _leftRange = value;
                NotifyOfPropertyChange(nameof(LeftRange));
                // Re-evaluates CanCompare so the submit button follows the new text.
                OnErrorsChanged();
            }
        }

        public string RightRange
        {
            get => _rightRange;
            set
            {
                _rightRange = value;
                NotifyOfPropertyChange(nameof(RightRange));
                OnErrorsChanged();
            }
        }

        public DelegateCommand SubmitRange { get; set; }

        public event System.EventHandler<CompareByPagesEventArgs> OnComparablePagesChanged;
        
        public bool IsToolBarVisible
        {
            get => _isToolBarVisible;
            set
            {
                _isToolBarVisible = value;
                NotifyOfPropertyChange(nameof(IsToolBarVisible));
            }
        }
        
        public bool IsInactiveToolBarVisible
        {
            get => _isInactiveToolBarVisible;
            set
            {
                _isInactiveToolBarVisible = value;
                NotifyOfPropertyChange(nameof(IsInactiveToolBarVisible));
            }
        }
        
        public int LeftMaxPage
        {
            get => _leftMaxPage;
            set
            {
                _leftMaxPage = value;
                NotifyOfPropertyChange(nameof(LeftMaxPage));
            }
        }
        public int RightMaxPage 
        {
            get => _rightMaxPage;
            set
            {
                _rightMaxPage = value;
                NotifyOfPropertyChange(nameof(RightMaxPage));
            }
        }

        private void StartCompareByPages()
        {
            OnComparablePagesChanged?.Invoke(this,
                new CompareByPagesEventArgs(ParseFilteredPages(LeftRange, LeftMaxPage), 
                    ParseFilteredPages(RightRange, RightMaxPage), _leftRange, _rightRange));
        }
        
        public void ShowInactiveToolBar()
        {
            IsInactiveToolBarVisible = true;
        }
        
        public void HideInactiveToolBar()
        {
            IsInactiveToolBarVisible = false;
        }
        
        private void InitCommands()
        {
            SubmitRange = new DelegateCommand(
                StartCompareByPages, CanCompare);
        }

        /// <summary>
        /// Any entry here blocks submitting, whatever field it belongs to.
        /// </summary>
        public Dictionary<object, IList<string>> Errors { get; set; }

        public void OnErrorsChanged()
        {
            // Only refreshes the command state; it does not change Errors.
            SubmitRange.RaiseCanExecuteChanged();
        }
        
        private bool CanCompare()
        {
            // Only the left range is required. An empty right range still allows submitting and is
            // parsed as entered.
            return !string.IsNullOrEmpty(LeftRange) && !Errors.Any();
        }

        public void SetMaxPages(int leftMaxPage, int rightMaxPage)
        {
            LeftMaxPage = leftMaxPage;
            RightMaxPage = rightMaxPage;
        }
        
        public void ShowToolBar()
        {
            IsToolBarVisible = true;
        }
        
        public void HideToolBar()
        {
            IsToolBarVisible = false;
        }

        private int[] ParseFilteredPages(string inputString, int maxPage)
        {
            return PagesPrintOrder.Parse(inputString, maxPage);
        }
        
    }
}
