/*
 * Orders recycle-bin nodes so the most recently deleted come first, reading each deletion date
 * from the node's storage item attributes.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.Client.Controls
{
    internal class RecycleBinNodeComparer : IComparer<NodeViewModel>
    {
        public int Compare(NodeViewModel x, NodeViewModel y)
        {
            // Negating gives descending order: if x was deleted later than y, DateTime.Compare
            // returns a positive value, the result is negative, and x sorts first.
            return -1 * DateTime.Compare(GetDeleteDate(x), GetDeleteDate(y));
        }

        private static DateTime GetDeleteDate(NodeViewModel node)
        {
            var md = node as IObjectNodeViewModel;
            if (md == null)
            {
                // Nodes that are not object nodes sort to the end.
                return DateTime.MinValue;
            }
            var item = md.StorageItem;
            Welletec.Pilot.DataClasses.DValue delDate;
            if (!item.Attributes.TryGetValue("DeleteDate 9349ED7C-C2D7-4B8B-852A-83140F158611", out delDate))
            {
                // Object nodes without a delete date sort to the front.
                return DateTime.MaxValue;
            }
            return (DateTime)delDate.DateValue;
        }
    }
}
