using System.Threading.Tasks;
using Welletec.Pilot.Client;
using Xunit;

namespace Welletec.Pilot.Tests
{
    /// <summary>
    /// The desktop programs' connection dialog (038 ConnectDialogViewModel over
    /// DatabaseUriValidationStrategy): it accepts an address that names a database and asks the
    /// server at that address's base for its single sign-on authority.
    /// </summary>
    public class ClientConnectDialogTests : ServerTestBase
    {
        [Fact]
        public async Task Dialog_checks_the_address_and_reads_the_servers_info()
        {
            var strategy = new DatabaseUriValidationStrategy();
            Assert.True(strategy.Validate(_url + "/" + _name));
            Assert.False(strategy.Validate(_url + "/"));

            var info = await strategy.RequestPilotServerInfoAsync(_url + "/");

            Assert.False(string.IsNullOrEmpty(info.Version));
            Assert.Null(info.OidcAuthorityName);
        }
    }
}
