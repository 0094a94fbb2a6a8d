/*
 * Drives RemoteFileSystem, the client-side view of the server's disk, from a logged-in server
 * administrator's connection, then checks the result straight on the local disk, which the test
 * server shares with the test. Each test connects through ServerTestBase, logs in with its
 * administrator credentials, and wraps the synchronous IServerAdminApi in RemoteFileSystem; the
 * login comes first so that the admin calls that follow run as an administrator.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.DataProtection;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.MyAdmin;
using Welletec.Pilot.Server.Api.Contracts;
using Xunit;

namespace Welletec.Pilot.Tests
{
    // MyAdmin's folder picker works on the server's disk through RemoteFileSystem over the
    // sync admin API, which the server serves through its surrogate of IServerAdminAsyncApi.
    public class MyAdminRemoteFileSystemTests : ServerTestBase
    {
        [Fact]
        public async Task Administrator_creates_a_server_folder_and_reads_its_parent()
        {
            var client = await ConnectAsync();
            await client.Get<IAuthenticationAsyncApi>().LoginServerAdministratorAsync(AdminLogin, AdminPassword.EncryptAes());
            var fileSystem = new RemoteFileSystem(client.Get<IServerAdminApi>());

            var path = Path.Combine(_folder, "archives", "new");
            // RemoteFileSystem's calls are synchronous, so they run on a pool thread through
            // Task.Run instead of blocking the test's async flow.
            await Task.Run(() => fileSystem.CreateFolder(path));

            Assert.True(Directory.Exists(path));
            // GetParentFolder removes one level: for _folder/archives/new it returns
            // _folder/archives.
            Assert.Equal(Path.Combine(_folder, "archives"), await Task.Run(() => fileSystem.GetParentFolder(path)));
        }

        [Fact]
        public async Task A_server_folder_holding_only_files_can_be_expanded_when_no_extension_is_asked()
        {
            var client = await ConnectAsync();
            await client.Get<IAuthenticationAsyncApi>().LoginServerAdministratorAsync(AdminLogin, AdminPassword.EncryptAes());
            var fileSystem = new RemoteFileSystem(client.Get<IServerAdminApi>());
            var parent = Path.Combine(_folder, "picked");
            Directory.CreateDirectory(Path.Combine(parent, "docs"));
            File.WriteAllText(Path.Combine(parent, "docs", "a.pdf"), "a");

            // Null stands for no extension filter; docs holds only a.pdf, yet the single node
            // returned for it must still report HasChildren so the picker can expand it.
            var nodes = await Task.Run(() => fileSystem.GetFileSystemNodes(new FileSystemNode { Kind = FileSystemNodeKind.Folder, Path = parent }, null, false).ToList());

            Assert.True(Assert.Single(nodes).HasChildren);
        }
    }
}
