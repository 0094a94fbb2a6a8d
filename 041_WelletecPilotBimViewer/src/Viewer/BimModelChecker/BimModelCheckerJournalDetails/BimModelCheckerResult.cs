/*
 * Defines the nodes of the model-check result tree. A shared base keeps children in a sorted
 * collection and handles visibility, expansion and checking. Items are leaves for single elements,
 * rules carry an instruction, a summary and a type icon, and folders add failure and success
 * counters that roll up through parent folders. The comparer orders children with folders first
 * and then by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimViewer.ViewModel;
using Welletec.Pilot.SDK;
using Welletec.Pilot.Theme.Controls;

namespace Welletec.Pilot.BimViewer.Viewer.BimModelChecker.BimModelCheckerJournalDetails
{
    public class BimModelCheckerResultBase : PropertyChangedBase, IBimModelCheckerResultItem, ITreeNode, INotifySortPropertyChanged
    {
        protected readonly SortedTreeNodesCollection<BimModelCheckerResultBase> _children;

        public BimModelCheckerResultBase()
        {
            // Children are kept in a collection ordered by the shared comparer.
            _children = new SortedTreeNodesCollection<BimModelCheckerResultBase>(this, BimModelCheckerResultItemComparer.Instance);
        }

        public bool IsRoot { get; set; }

        public string Name { get; set; }

        public ITreeNode Parent { get; set; }
        ITreeNodesCollection<ITreeNode> ITreeNode.Children => _children;

        public IEnumerable<IBimModelCheckerResultItem> Children => _children;

        /// <summary>
        /// Only visible children count, so a node whose children are all hidden reports none.
        /// </summary>
        public bool HasChildren => Children.Any(x => x.IsVisible);

        private bool _showChildren;
        public bool ShowChildren
        {
            get { return _showChildren; }
            set
            {
                // An unchanged value is ignored; a change is always stored but is only announced
                // when a visible child exists.
                if (value == ShowChildren)
                    return;

                _showChildren = value;
                if (HasChildren)
                    NotifyOfPropertyChange(nameof(ShowChildren));
            }
        }

        public bool ShowExpander { get; set; } = true;

        private bool _isVisible = true;
        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                _isVisible = value;
                NotifyOfPropertyChange(nameof(IsVisible));
            }
        }

        public bool CanBeChecked => true;

        private bool _isChecked;

        public bool IsHighlighted { get; set; } = true;

        public event System.EventHandler SortPropertyChanged;

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                _isChecked = value;
                NotifyOfPropertyChange(nameof(IsChecked));
            }
        }

        public bool IsLoading { get; }

        public void AddItem(BimModelCheckerResultBase item)
        {
            // Each addition re-announces HasChildren and raises SortPropertyChanged for this node.
            _children.Add(item);
            NotifyOfPropertyChange(nameof(HasChildren));
            SortPropertyChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public class BimModelCheckerResultItem : BimModelCheckerResultBase
    {
        public BimModelCheckerResultItem(IfcNodeId elementId, string nodeName, string type, bool status)
        {
            Name = nodeName;
            TargetNodeId = elementId;
            Type = type;
            Status = status;
            // Items are leaves, so their expander is hidden.
            ShowExpander = false;
            NotifyOfAllPropertiesChanged();
        }

        public IfcNodeId TargetNodeId { get; set; }

        public string Type { get; set; }

        public bool Status { get; set; }

        public string Text => string.Empty;
    }

    public class BimModelCheckerResultRule : BimModelCheckerResultBase
    {
        private IType _type;

        public BimModelCheckerResultRule(string nodeName, string instruction, int failed, IType type)
        {
            Name = nodeName;
            Instruction = instruction;
            // The count is formatted into the summary once, at construction, and is not updated
            // afterwards.
            Summary = string.Format(Properties.Resources.BimModekCheckTotallIssues, failed);
            _type = type;
            NotifyOfAllPropertiesChanged();
        }
        public System.Windows.Media.ImageSource Icon
        {
            get
            {
                // No type means no icon; otherwise the SVG bytes are converted again on every
                // read.
                if (_type == null) return null;                
                return Converters.ByteImageConverter.Convert(_type.SvgIcon);
            }
        }

        public string IconHint => null;

        public string Instruction { get; set; }

        public string Summary { get; set; }
    }

    public class BimModelCheckerResultFolder : BimModelCheckerResultRule
    {
        private int _failed;
        private int _successes;

        public BimModelCheckerResultFolder(string nodeName, IType type, bool showCounters)
            : base(nodeName, string.Empty, -1, type)
        {
            ShowCounters = showCounters;
            NotifyOfAllPropertiesChanged();
        }

        public bool ShowCounters { get; set; }

        public int Failed
        {
            get => _failed;
            set
            {
                // Only the difference is pushed upward, so repeated assignments stay consistent:
                // setting 3 and then 5 adds 3 and then 2 to the parent, which forwards the same
                // amounts to its own parent.
                var delta = value - _failed;
                _failed = value;
                NotifyOfPropertyChange(nameof(Failed));
                (Parent as BimModelCheckerResultFolder)?.AddFailed(delta);
            }
        }

        public int Successes
        {
            get => _successes;
            set
            {
                var delta = value - _successes;
                _successes = value;
                NotifyOfPropertyChange(nameof(Successes));
                (Parent as BimModelCheckerResultFolder)?.AddSuccesses(delta);
            }
        }
        /// <summary>
        /// These helpers apply a delta through the setters, which is how a child's change climbs
        /// the folder chain.
        /// </summary>
        public void AddSuccesses(int successes)
        {
            Successes += successes;
        }
        public void AddFailed(int failed)
        {
            Failed += failed;
        }
    }

    public class BimModelCheckerResultItemComparer : IComparer<BimModelCheckerResultBase>
    {
        public static readonly BimModelCheckerResultItemComparer Instance = new BimModelCheckerResultItemComparer();

        private BimModelCheckerResultItemComparer()
        {
        }

        public int Compare(BimModelCheckerResultBase x, BimModelCheckerResultBase y)
        {
            // Sort by 1) Folder or Node or Unknown, 2) Name
            if (x == null && y == null)
                return 0;

            // Nulls sort after all nodes.
            if (x == null)
                return 1;

            if (y == null)
                return -1;

            var xIsFolder = x is BimModelCheckerResultFolder;
            var yIsFolder = y is BimModelCheckerResultFolder;

            // Folders come before items and plain rules.
            if (xIsFolder != yIsFolder)
                return xIsFolder ? -1 : 1;

            // StrCmpLogicalW compares runs of digits as numbers, so "Part 2" sorts before "Part
            // 10".
            return StrCmpLogicalW(x.Name, y.Name);
        }

        [System.Runtime.InteropServices.DllImport("shlwapi.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        private static extern int StrCmpLogicalW(string psz1, string psz2);
    }
}
