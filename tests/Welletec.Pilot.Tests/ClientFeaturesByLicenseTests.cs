using Welletec.Pilot.Common;
using Welletec.Pilot.LicenseCoreShared;
using Xunit;

namespace Welletec.Pilot.Tests
{
    // The desktop programs register the features their licence type gives (ContainerBootstrapper);
    // the client's gates compare them by order and by equality.
    public class ClientFeaturesByLicenseTests
    {
        [Fact]
        public void EnterpriseOpensEveryGateAndIceAllButTheEnterpriseOnes()
        {
            var enterprise = ClientFeaturesByLicense.Get(LicenseCodes.PILOT_ENTERPRISE);
            var ice = ClientFeaturesByLicense.Get(LicenseCodes.PILOT_ICE);

            // Enterprise commands of the new tab (TabViewModel) and the files search (SearchExpressionContext).
            Assert.True(enterprise == ClientFeatures.Advanced && enterprise == (ClientFeatures.Search | ClientFeatures.VFS));
            Assert.False(ice == ClientFeatures.Advanced || ice == ClientFeatures.Paid || ice == (ClientFeatures.Search | ClientFeatures.VFS));
            // Search and calendar tabs (TabHostViewModel), merge and export menus (MenuItemsProvider).
            foreach (var features in new[] { enterprise, ice })
            {
                Assert.True(features == ClientFeatures.Complete || features == ClientFeatures.NoDraftsAbility);
                Assert.True(features > ClientFeatures.DocumentMerger && features >= ClientFeatures.Export);
                Assert.False(features.HasFlag(ClientFeatures.Mobile));
            }
        }

        [Fact]
        public void EcmAndStorageGetTheirOwnLevelsAndOtherCodesNone()
        {
            var ecm = ClientFeaturesByLicense.Get(LicenseCodes.PILOT_ECM);
            Assert.Equal(ClientFeatures.ECM, ecm);
            Assert.True(ecm > ClientFeatures.DocumentMerger);
            Assert.False(ecm == ClientFeatures.Complete || ecm == ClientFeatures.NoDraftsAbility);

            var storage = ClientFeaturesByLicense.Get(LicenseCodes.PILOT_STORAGE);
            Assert.False(storage < ClientFeatures.PilotStorage);
            Assert.NotEqual(ClientFeatures.ECM, storage);

            Assert.Equal(ClientFeatures.None, ClientFeaturesByLicense.Get(LicenseCodes.PILOT_BIM));
        }
    }
}
