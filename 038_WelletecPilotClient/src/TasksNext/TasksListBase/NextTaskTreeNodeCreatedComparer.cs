/*
 * Orders task nodes newest first by their storage item's creation time, with null nodes before all
 * others; because y is compared to x, a later-created node sorts ahead of an earlier one.
 */
using System.Collections.Generic;
using Welletec.Pilot.Client.TasksNext.TaskNode;

namespace Welletec.Pilot.Client.TasksNext.TasksListBase
{
	class NextTaskTreeNodeCreatedComparer : IComparer<NextTaskTreeNode>
	{
		public static readonly NextTaskTreeNodeCreatedComparer Instance = new NextTaskTreeNodeCreatedComparer();

		private NextTaskTreeNodeCreatedComparer() { }

		public int Compare(NextTaskTreeNode x, NextTaskTreeNode y)
		{
			if (x == null && y == null) return 0;
			if (x == null) return -1;
			if (y == null) return 1;

			return y.StorageItem.Created.CompareTo(x.StorageItem.Created);
		}
	}
}
