/*
 * Extension helpers that list a data object's file snapshots, the actual one first, and pick the
 * digital signature files out of a snapshot.
 */
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.Client.Xps.Signature
{
    internal static class SnapshotExtensions
    {
        /// <summary>
        /// The actual snapshot first, then the previous ones.
        /// </summary>
        public static IEnumerable<IFilesSnapshot> AllFileSnapshots(this IDataObject dataObject)
        {
            return new[] { dataObject.ActualFileSnapshot }.Concat(dataObject.PreviousFileSnapshots);
        }

        public static IReadOnlyList<INFile> GetAnyDigitalSignatureFiles(this INFilesSnapshot snapshot)
        {
            // Each file is checked against the snapshot's whole file list, because the test is
            // given all the files.
            return snapshot.Files.Where(x => x.IsAnyDigitalSignatureFile(snapshot.Files)).ToList();
        }
    }
}
