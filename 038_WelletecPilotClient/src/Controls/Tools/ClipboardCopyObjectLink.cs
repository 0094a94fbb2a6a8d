/*
 * Packs object references into a WPF DataObject for the clipboard. The object ids go in as an
 * ArrayList under the format name the caller gives. One URL per object is built from the current
 * connection string and handed to ClipboardHandler.FillLinks. Node selections go through
 * CopyObjectToClipboard, which can add a version timestamp for versioned nodes, while plain
 * objects and id/date pairs go through CopyObjectsToClipboard.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Common;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Tools;
using IObject = Welletec.Pilot.ProjectionsRepository.IObject;

namespace Welletec.Pilot.Client.Controls.Tools
{
    internal static class ClipboardCopyObjectLink
    {
        public static DataObject CopyObjectToClipboard(IEnumerable<IObjectNodeViewModel> nodes, 
            string copiedNodesDataTypeName, ICredentialsProvider credentialsProvider)
        {
            var nodesList = nodes.ToList();

            var listOfObjects = new ArrayList();
            // The ArrayList holds RealId values, while the URLs below are built from NavigationId.
            nodesList.ForEach(x => listOfObjects.Add(x.RealId));

            var copyData = new DataObject();
            copyData.SetData(copiedNodesDataTypeName, listOfObjects);

            var urls = GetPilotUrls(
                nodesList.Select(
                    x =>
                    {
                        var versionNode = x as IVersionableObjectNodeViewModel;
                        // The first checked snapshot's date is used only when the versions list is
                        // expanded; with no snapshot checked the date is null and the URL carries
                        // no version.
                        if (versionNode != null && versionNode.IsVersionsExpanded)
                        {
                            var selected =
                                versionNode.FileSnapshots.FirstOrDefault(f => f.IsChecked);
                            return new Tuple<Guid, DateTime?>(x.NavigationId, selected?.DateUtc);
                        }
                        return new Tuple<Guid, DateTime?>(x.NavigationId, null);
                    }),
                credentialsProvider);
            // GetPilotUrls yields one URL per input, so this return is taken only for an empty
            // selection.
            if (!urls.Any()) return copyData;

            ClipboardHandler.FillLinks(copyData, urls);
            return copyData;
        }

        internal static DataObject CopyObjectsToClipboard(IEnumerable<IObject> objects, 
            string copiedDataTypeName, ICredentialsProvider credentialsProvider)
        {
            return CopyObjectsToClipboard(objects.Select(x => new Tuple<Guid, DateTime?>(x.Id, null)), copiedDataTypeName,
                credentialsProvider);
        }

        public static DataObject CopyObjectsToClipboard(IEnumerable<Tuple<Guid, DateTime?>> objectIds, 
            string copiedDataTypeName, ICredentialsProvider credentialsProvider)
        {
            var objectsIdsArray = objectIds.ToArray();
            var listOfObjects = new ArrayList();
            objectsIdsArray.ForEach(x => listOfObjects.Add(x.Item1));

            var copyData = new DataObject();
            copyData.SetData(copiedDataTypeName, listOfObjects);

            var urls = GetPilotUrls(objectsIdsArray, credentialsProvider);
            if (!urls.Any())
            {
                return copyData;
            }

            ClipboardHandler.FillLinks(copyData, urls);
            return copyData;
        }

        public static string[] GetPilotUrls(IEnumerable<Tuple<Guid, DateTime?>> objectIds, ICredentialsProvider credentialsProvider)
        {
            // The connection string is fetched once per call and shared by every URL.
            var connectionString = credentialsProvider.GetConnectionCredentials().GetConnectionString();
            // Example: connection string C, id G and a date whose ticks are T give C/url?id=G&v=T;
            // without a date the &v part is left out.
            var serverName = $"{connectionString}/url?id=";
            return objectIds.Select(x =>
                x.Item2 != null ? $"{serverName}{x.Item1}&v={x.Item2.Value.Ticks}" : $"{serverName}{x.Item1}")
                .ToArray();
        }
    }
}
