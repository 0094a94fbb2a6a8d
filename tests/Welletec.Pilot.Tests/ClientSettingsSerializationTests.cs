/*
 * Installs the client settings serializer, built from a store factory that knows the current user
 * and a temporary local cache. Its product name is unique to each test-class instance, so every
 * roaming folder is separate. SettingsSerializer.Current then saves and restores the sample
 * settings classes, whose attributes choose the store kind, user scope and version of each
 * property. Each test saves through one object and restores into a fresh one, as a restart would.
 * Dispose deletes the roaming and local folders the test wrote.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using Welletec.Pilot.Common;
using Welletec.Pilot.ProjectionsRepository;
using Xunit;
using GuidListS = Welletec.Pilot.BimViewer.Tools.SettingsSerialization.GuidListS;

namespace Welletec.Pilot.Tests
{
    /// <summary>
    /// The client's settings serialization (031 SettingsSerializer, SettingsStoreFactory), set up
    /// as ClientApp.SetSettingsSerializer does, and the client core's settings kept through it.
    /// </summary>
    public sealed class ClientSettingsSerializationTests : IDisposable
    {
        /// <summary>
        /// Supplies the user name that the store factory reads. A test changes it to act as another
        /// user.
        /// </summary>
        private sealed class PilotUser : IUserNameProvider
        {
            public string UserName { get; set; }
        }

        /// <summary>
        /// Layout goes to the local store and Draft to the user store, scoped to one user. Zoom
        /// goes to the roaming store at version 2, with a default of 100.
        /// </summary>
        private sealed class ViewSettings : ISupportSettingsSerialization
        {
            [SerializableSetting(StoreKind.Local)]
            public string Layout { get; set; }

            [SerializableSetting(StoreKind.User, true)]
            public string Draft { get; set; }

            [SerializableSetting(StoreKind.Roaming, Version = 2)]
            public int Zoom { get; set; }

            public string UniqueName => "View";

            public void FillDefaultValues(Dictionary<string, object> defaultValuesByName)
            {
                defaultValuesByName[nameof(Zoom)] = 100;
            }

            /// <summary>
            /// Receives a stored value together with the version it was saved under. Only version-1
            /// values are rescaled, by ten; any other version returns false.
            /// </summary>
            public bool Convert(ref object value, int version)
            {
                if (version != 1)
                    return false;
                value = (int)value * 10;
                return true;
            }
        }

        /// <summary>
        /// Shares the unique name of ViewSettings, so its version-1 Zoom is written where
        /// ViewSettings later reads it.
        /// </summary>
        private sealed class OldViewSettings : ISupportSettingsSerialization
        {
            [SerializableSetting(StoreKind.Roaming, Version = 1)]
            public int Zoom { get; set; }

            public string UniqueName => "View";

            public void FillDefaultValues(Dictionary<string, object> defaultValuesByName)
            {
            }
        }

        /// <summary>
        /// Holds one server-kind property and one session-kind property, to show where each ends
        /// up.
        /// </summary>
        private sealed class NodeSettings : ISupportSettingsSerialization
        {
            [SerializableSetting(StoreKind.Server)]
            public string Nodes { get; set; }

            [SerializableSetting(StoreKind.Session)]
            public string Grid { get; set; }

            public string UniqueName => "Nodes";

            public void FillDefaultValues(Dictionary<string, object> defaultValuesByName)
            {
            }
        }

        private readonly string _product = "Pilot-Tests-" + Guid.NewGuid().ToString("N");
        private readonly string _localCache = Path.Combine(Path.GetTempPath(), "pilot-settings-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The user name joins a server address and a user. Changing it later switches which
        /// user-scoped values are visible.
        /// </summary>
        private readonly PilotUser _user = new PilotUser { UserName = "http://server:5545-alice" };

        public ClientSettingsSerializationTests()
        {
            // Installing the serializer here is what makes SettingsSerializer.Current, used by
            // every test, refer to it.
            LayoutSerializer.SetApplicationSettingsSerializer(
                new SettingsSerializer(new SettingsStoreFactory(_user, _localCache), new CommonKnownTypeProvider(), _product));
        }

        public void Dispose()
        {
            // xUnit builds a new instance for each test, so this deletes only the folders named by
            // this instance's product name and cache path.
            var roaming = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "WELLETEC", _product);
            foreach (var folder in new[] { roaming, _localCache })
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
        }

        [Fact]
        public void The_client_core_finds_its_databases_recent_objects_and_folder_sorting_again_after_a_restart()
        {
            var databaseId = Guid.NewGuid();
            // Each store is written through one instance and read through a new one, as after a
            // restart. The person id is kept under the database URL it was given with.
            new DatabaseSettingsKeeper(_localCache).Initialized("http://server:5545", databaseId, "http://server:5545/alice", 7);
            var objectId = Guid.NewGuid();
            new AvailableForMeProvider().AddObjectId(objectId);
            var folderId = Guid.NewGuid();
            new NodeSortingStorage("http://server:5545").SetNodeSortState(new NodeSortStateS(folderId, "Title", ListSortDirection.Descending));

            var keeper = new DatabaseSettingsKeeper(_localCache);
            Assert.Equal(databaseId, keeper.GetDatabaseId("http://server:5545"));
            Assert.Equal(7, keeper.GetPersonId("http://server:5545/alice"));
            Assert.Equal(new[] { objectId }, new AvailableForMeProvider().GetObjectsIds());
            var sortState = new NodeSortingStorage("http://server:5545").GetNodeSortState(folderId);
            Assert.Equal("Title", sortState.PropertyName);
            Assert.Equal(ListSortDirection.Descending, sortState.SortDirection);
        }

        [Fact]
        public void A_local_setting_stays_in_the_local_cache_and_a_user_specific_one_is_read_by_that_user_only()
        {
            // Saving the local setting creates View.xml under the cache's Settings folder.
            SettingsSerializer.Current.Save(new ViewSettings { Layout = "wide", Draft = "hello", Zoom = 120 });
            Assert.True(File.Exists(Path.Combine(_localCache, "Settings", "View.xml")));

            var restored = new ViewSettings();
            SettingsSerializer.Current.Restore(restored);
            Assert.Equal(("wide", "hello", 120), (restored.Layout, restored.Draft, restored.Zoom));

            // After the switch to another user, the local and roaming values are still read, but
            // the user-scoped Draft comes back null.
            _user.UserName = "http://server:5545-bob";
            var otherUsers = new ViewSettings();
            SettingsSerializer.Current.Restore(otherUsers);
            Assert.Equal(("wide", null, 120), (otherUsers.Layout, otherUsers.Draft, otherUsers.Zoom));
        }

        [Fact]
        public void A_value_of_an_older_version_goes_through_Convert_and_a_setting_never_stored_gets_its_default()
        {
            // Nothing has been stored yet, so Zoom takes the 100 from FillDefaultValues.
            var fresh = new ViewSettings();
            SettingsSerializer.Current.Restore(fresh);
            Assert.Equal(100, fresh.Zoom);

            // The 12 saved at version 1 passes through Convert on restore: 12 times 10 gives 120.
            SettingsSerializer.Current.Save(new OldViewSettings { Zoom = 12 });
            var converted = new ViewSettings();
            SettingsSerializer.Current.Restore(converted);
            Assert.Equal(120, converted.Zoom);
        }

        [Fact]
        public void A_server_setting_is_kept_in_the_local_cache_and_a_session_one_in_no_store()
        {
            // The server-kind value is written to Nodes.xml in the local cache. The session-kind
            // Grid is not stored anywhere, so it restores as null.
            SettingsSerializer.Current.Save(new NodeSettings { Nodes = "a;b", Grid = "wide" });
            Assert.True(File.Exists(Path.Combine(_localCache, "Settings", "Nodes.xml")));

            var restored = new NodeSettings();
            SettingsSerializer.Current.Restore(restored);
            Assert.Equal(("a;b", null), (restored.Nodes, restored.Grid));
        }

        [Fact]
        public void The_tab_hosts_open_tabs_come_back_in_their_order_and_none_are_restored_where_none_were_saved()
        {
            // Without a saved state, the restored tab list is empty rather than null.
            var fresh = new Welletec.Pilot.Client.TabState();
            SettingsSerializer.Current.Restore(fresh);
            Assert.Empty(fresh.TabsList.Tabs);

            var extensionId = Guid.NewGuid();
            var saved = new Welletec.Pilot.Client.TabState();
            saved.TabsList.Tabs.Add(new TabS { TabType = TabType.Document, Selection = GuidListS.FromList(new List<Guid> { Guid.NewGuid() }) });
            saved.TabsList.Tabs.Add(new TabS { TabType = TabType.Extension, Selection = GuidListS.FromList(new List<Guid> { extensionId }), Tag = "model", Title = "BIM", IsActive = true });
            SettingsSerializer.Current.Save(saved);

            var restored = new Welletec.Pilot.Client.TabState();
            SettingsSerializer.Current.Restore(restored);
            // The tabs come back in the order they were added. The extension tab keeps its
            // selection, tag, title and active flag.
            Assert.Equal(new[] { TabType.Document, TabType.Extension }, restored.TabsList.Tabs.ConvertAll(t => t.TabType));
            var extensionTab = restored.TabsList.Tabs[1];
            Assert.Equal((extensionId, "model", "BIM", true), (extensionTab.Selection.List[0], extensionTab.Tag, extensionTab.Title, extensionTab.IsActive));
        }
    }
}
