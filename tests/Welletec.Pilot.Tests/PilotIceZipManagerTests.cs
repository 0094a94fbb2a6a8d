/*
 * Packs folders with PilotICE.ZipManager through the IZipManager interface and unpacks them into
 * fresh folders under a per-test temporary directory, which the constructor creates and Dispose
 * deletes with everything in it. The first two tests use one manager for several packs in a row,
 * including after a save that threw, and rely on a stateful call order: SetCurrentFile chooses the
 * archive that the one-argument Unzip then reads. The last test builds its archive directly with
 * System.IO.Compression so it can hold an entry name the manager would not write.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Welletec.Pilot.Client.ZipManager;
using Xunit;

namespace Welletec.Pilot.Tests
{
    /// <summary>
    /// PilotICE's IZipManager (065 ZipManager, registered by its container): a folder packed into a
    /// zip comes back whole, and an archive with an entry outside the target folder is refused
    /// before anything is written.
    /// </summary>
    public class PilotIceZipManagerTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own directory and
        /// parallel runs never share folders.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "ice-zip-" + Guid.NewGuid().ToString("N"));

        public PilotIceZipManagerTests() => Directory.CreateDirectory(_dir);

        public void Dispose() => Directory.Delete(_dir, true);

        [Fact]
        public void FolderPackedAndUnpackedComesBackWhole()
        {
            var source = Directory.CreateDirectory(Path.Combine(_dir, "source")).FullName;
            Directory.CreateDirectory(Path.Combine(source, "sub"));
            // A Cyrillic file name checks that non-ASCII entry names survive the round trip.
            File.WriteAllText(Path.Combine(source, "план.txt"), "a");
            File.WriteAllText(Path.Combine(source, "sub", "b.txt"), "b");

            IZipManager zip = new PilotICE.ZipManager();
            var archive = Path.Combine(_dir, "a.zip");
            zip.CompressToZip(archive, source);
            // a second pack through the same manager starts a new archive
            zip.CompressToZip(Path.Combine(_dir, "b.zip"), Path.Combine(source, "sub"));

            // The one-argument Unzip reads whichever archive SetCurrentFile last chose, so this
            // call has to come before it.
            zip.SetCurrentFile(archive);
            var target = Path.Combine(_dir, "out");
            // The target folder does not exist beforehand, so Unzip has to create it.
            zip.Unzip(target);

            Assert.Equal("a", File.ReadAllText(Path.Combine(target, "план.txt")));
            // The file in sub comes back in its subfolder, so relative paths inside the archive
            // are kept.
            Assert.Equal("b", File.ReadAllText(Path.Combine(target, "sub", "b.txt")));
        }

        [Fact]
        public void PackAfterAFailedSaveMakesANewArchive()
        {
            var first = Directory.CreateDirectory(Path.Combine(_dir, "first")).FullName;
            File.WriteAllText(Path.Combine(first, "a.txt"), "a");
            var second = Directory.CreateDirectory(Path.Combine(_dir, "second")).FullName;
            File.WriteAllText(Path.Combine(second, "b.txt"), "b");

            IZipManager zip = new PilotICE.ZipManager();
            // the folder to save into does not exist, so this save fails
            Assert.ThrowsAny<Exception>(() => zip.CompressToZip(Path.Combine(_dir, "missing", "a.zip"), first));
            var archive = Path.Combine(_dir, "b.zip");
            // After the failed save the same manager must start afresh: this archive holds only
            // b.txt and nothing from first.
            zip.CompressToZip(archive, second);

            var target = Path.Combine(_dir, "out");
            zip.Unzip(archive, target);
            // Searching all directories makes sure nothing from the failed pack turned up anywhere
            // under the target.
            Assert.Equal(new[] { "b.txt" }, Directory.GetFiles(target, "*", SearchOption.AllDirectories).Select(Path.GetFileName));
        }

        [Fact]
        public void EntryOutsideTheTargetIsRefusedAndNothingIsWritten()
        {
            var archive = Path.Combine(_dir, "evil.zip");
            using (var zip = ZipFile.Open(archive, ZipArchiveMode.Create))
            {
                using (var w = new StreamWriter(zip.CreateEntry("good.txt").Open())) w.Write("g");
                // An entry named ../evil.txt points one level above the target folder, into _dir
                // itself, which is where the last assertion looks.
                using (var w = new StreamWriter(zip.CreateEntry("../evil.txt").Open())) w.Write("e");
            }

            var target = Path.Combine(_dir, "out");
            Assert.Throws<IOException>(() => new PilotICE.ZipManager().Unzip(archive, target));
            // Together with the next check this shows the refusal comes before extraction: not
            // even good.txt, the first entry, was written, and the target folder was never
            // created.
            Assert.False(Directory.Exists(target));
            Assert.False(File.Exists(Path.Combine(_dir, "evil.txt")));
        }
    }
}
