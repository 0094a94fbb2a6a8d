/*
 * Comparers that order nodes by a date read from IObjectNodeViewModel, each subclass picking
 * created, modified or deleted date. The base class compares ascending and flips the sign for
 * descending. Nodes that are not object nodes sort after object nodes when ascending and before
 * them when descending.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Controls;

namespace Welletec.Pilot.Client.Controls
{
    public class NodeViewModelCreatedDateComparer : NodeViewModelDateTimeComparerBase
    {
        public NodeViewModelCreatedDateComparer(bool ascending) : base(ascending)
        {
        }

        protected override DateTime GetValue(IObjectNodeViewModel node)
        {
            return node.Created;
        }
    }

    public class NodeViewModelModifiedDateComparer : NodeViewModelDateTimeComparerBase
    {
        public NodeViewModelModifiedDateComparer(bool ascending) : base(ascending)
        {
        }

        protected override DateTime GetValue(IObjectNodeViewModel node)
        {
            return node.ModifiedDate;
        }
    }

    public class NodeViewModelDeletedDateComparer : NodeViewModelDateTimeComparerBase
    {
        public NodeViewModelDeletedDateComparer(bool ascending) : base(ascending)
        {
        }

        protected override DateTime GetValue(IObjectNodeViewModel node)
        {
            // Nodes without a delete date count as DateTime.MinValue, so they come first when
            // ascending.
            return node.DeleteDate ?? DateTime.MinValue;
        }
    }

    public abstract class NodeViewModelDateTimeComparerBase : IComparer<INodeViewModel>
    {
        private readonly bool _ascending;

        protected abstract DateTime GetValue(IObjectNodeViewModel node);

        protected NodeViewModelDateTimeComparerBase(bool ascending)
        {
            _ascending = ascending;
        }

        public int Compare(INodeViewModel x, INodeViewModel y)
        {
            var result = CompareAscending(x, y);
            if (!_ascending)
            {
                result *= -1;
            }

            return result;
        }

        private int CompareAscending(INodeViewModel x, INodeViewModel y)
        {
            // Reference equality, including both null, short-circuits to 0.
            if (x == y)
            {
                return 0;
            }

            var xNode = x as IObjectNodeViewModel;
            var yNode = y as IObjectNodeViewModel;
            if (xNode == null)
            {
                // Example: x is not an object node and y is, so the result is 1 and x follows y;
                // with ascending false it becomes -1.
                return yNode == null ? 0 : 1;
            }

            if (yNode == null)
            {
                return -1;
            }

            return GetValue(xNode).CompareTo(GetValue(yNode));
        }
    }
}
