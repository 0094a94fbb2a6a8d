using System;
using Welletec.Pilot.Client;
using Welletec.Pilot.DataClasses;
using Xunit;

namespace Welletec.Pilot.Tests
{
    // The main window's licence strips read the licence the server sends (MainViewModelBase.OnLicenseInfoReceived):
    // the attention strip while a trial runs, the error strip's hint once it has ended.
    public class LicenseTrialPeriodTests
    {
        [Fact]
        public void OnlyATrialEndsAtValidTo()
        {
            var now = new DateTime(2026, 12, 15, 12, 0, 0);
            var running = new LicenseExternalData { IsTrial = true, ValidTo = now.AddDays(3) };
            var ended = new LicenseExternalData { IsTrial = true, ValidTo = now.AddDays(-1) };
            // A bought licence's ValidTo ends its updates: it is used on, so neither strip speaks of an end.
            var bought = new LicenseExternalData { IsTrial = false, ValidTo = now.AddDays(-1) };

            Assert.True(LicenseTrialPeriod.IsRunning(running, now));
            Assert.False(LicenseTrialPeriod.HasEnded(running, now));
            Assert.False(LicenseTrialPeriod.IsRunning(ended, now));
            Assert.True(LicenseTrialPeriod.HasEnded(ended, now));
            Assert.False(LicenseTrialPeriod.IsRunning(bought, now) || LicenseTrialPeriod.HasEnded(bought, now));
            // The server's own expiry flag ends a trial whatever the client's clock says.
            running.IsExpired = true;
            Assert.True(LicenseTrialPeriod.HasEnded(running, now) && !LicenseTrialPeriod.IsRunning(running, now));
            Assert.False(LicenseTrialPeriod.IsRunning(null, now) || LicenseTrialPeriod.HasEnded(null, now));
        }
    }
}
