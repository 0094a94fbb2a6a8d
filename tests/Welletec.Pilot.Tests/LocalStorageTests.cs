using System;
using System.IO;
using System.Linq;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Xunit;

namespace Welletec.Pilot.Tests
{
    // The client's local SQLite cache (048 LocalStorage): a new file gets the whole upgrade chain,
    // and what is stored is read back after the file is opened again.
    public class LocalStorageTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "localstorage-" + Guid.NewGuid());
        private string FileName => Path.Combine(_folder, "storage.dat");

        public LocalStorageTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        private static DObject NewObject(Guid fileId)
        {
            var obj = new DObject { Id = Guid.NewGuid(), TypeId = 7, ParentId = DObject.RootId, CreatorId = 2, Created = new DateTime(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc) };
            obj.ActualFileSnapshot.Files.Add(new DFile { Name = "a.txt", Body = new DFileBody { Id = fileId, Size = 3 } });
            return obj;
        }

        [Fact]
        public void ObjectsChangesetsAndAnOfflineChangeOutliveReopening()
        {
            var fileId = Guid.NewGuid();
            var obj = NewObject(fileId);
            var offline = new DChangesetData(Guid.NewGuid(), DateTime.UtcNow, 2, "offline", new[] { new DChange(null, NewObject(Guid.NewGuid())) });

            using (var storage = new Welletec.Pilot.LocalStorage.LocalStorage(FileName))
            {
                storage.UpdateObject(new NObject(obj));
                storage.AddChangesets(new INChangeset[] { new NChangeset(new DChangeset(10, Guid.NewGuid(), new[] { obj.Id })), new NChangeset(new DChangeset(12, Guid.NewGuid(), new[] { obj.Id })) });
                storage.AddLocalChangeset(offline);
            }

            using (var storage = new Welletec.Pilot.LocalStorage.LocalStorage(FileName))
            {
                Assert.Equal(obj.ParentId, storage.LoadObject(obj.Id).ParentId);
                Assert.Equal(1, storage.GetObjectsCount());
                Assert.Equal(new[] { fileId }, storage.GetFileIds(-1));
                Assert.Empty(storage.GetFileIds(7));

                Assert.Equal(10, storage.GetMinKnownChangesetId());
                Assert.Equal(12, storage.GetMaxKnownChangesetId());
                Assert.Equal(12, storage.GetMaxChangesetIdByObject(obj.Id));
                Assert.Equal(new long[] { 12 }, storage.GetChangesetIds(11));

                var kept = Assert.Single(storage.LoadLocalChangesets());
                Assert.Equal(offline.Identity, kept.Identity);
                Assert.Equal("offline", kept.Reason);
                storage.RemoveLocalChangeset(offline.Identity);
                Assert.Empty(storage.LoadLocalChangesets());
            }
        }

        [Fact]
        public void UncommittedTransactionLeavesNothingBehind()
        {
            var obj = NewObject(Guid.NewGuid());
            using (var storage = new Welletec.Pilot.LocalStorage.LocalStorage(FileName))
            {
                using (storage.BeginTransaction())
                    storage.UpdateObject(new NObject(obj));

                Assert.Null(storage.LoadObject(obj.Id));
            }
        }
    }
}
