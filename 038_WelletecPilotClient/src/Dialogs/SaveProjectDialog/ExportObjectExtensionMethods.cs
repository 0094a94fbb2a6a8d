/*
 * Adds Descendants, a lazy depth-first walk over an ExportObject tree that yields the root first.
 */
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Updater.Interface;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Welletec.Pilot.Client.Dialogs.SaveProjectDialog
{
    internal static class ExportObjectExtensionMethods
    {
        public static IEnumerable<ExportObject> Descendants(this ExportObject root)
        {
            // A stack replaces recursion, and children are pushed in order and popped in reverse;
            // for a root with children A and B the walk yields root, then B and its subtree, then
            // A.
            var nodes = new Stack<ExportObject>(new[] { root });
            while (nodes.Any())
            {
                var node = nodes.Pop();
                yield return node;
                foreach (var n in node.Children)
                {
                    nodes.Push(n);
                }
            }
        }
    }
}
