using System;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LicenseCoreShared;
using Xunit;

namespace Welletec.Pilot.Tests
{
    // The main window's licence strips (038 ErrorViewModel/AttentionViewModel.SetLicense) hand the six flags of the
    // licence the server sends (MainViewModelBase.OnLicenseInfoReceived) to 047's LicenseInformationResolver: the
    // attention strip shows while it gives TrialFull, the error strip's hint at TrialDemo.
    public class LicenseInformationResolverTests
    {
        private static LicenseState Resolve(LicenseExternalData license)
        {
            var resolver = new LicenseInformationResolver();
            resolver.Update(license.IsCorrupted, license.IsFreeLicense, license.IsTrial, license.IsExpired, license.IsTemporary, license.IsDamaged);
            return resolver.State;
        }

        [Fact]
        public void A_running_trial_is_TrialFull_an_ended_one_TrialDemo_a_corrupted_one_Cheated()
        {
            var validTo = new DateTime(2026, 12, 31);

            Assert.Equal(LicenseState.TrialFull, Resolve(new LicenseExternalData { IsTrial = true, ValidTo = validTo }));
            Assert.Equal(LicenseState.TrialDemo, Resolve(new LicenseExternalData { IsTrial = true, IsExpired = true, ValidTo = validTo }));
            // Corruption comes first: neither strip speaks of the trial.
            Assert.Equal(LicenseState.Cheated, Resolve(new LicenseExternalData { IsTrial = true, IsCorrupted = true, ValidTo = validTo }));
        }
    }
}
