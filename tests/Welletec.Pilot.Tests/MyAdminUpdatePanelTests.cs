/*
 * Feeds a scripted sequence of update-server reports into UpdateServerListener and folds each
 * state event through PilotUpdateInfoPanelResolver.GetFields, which takes the previous panel
 * fields and returns the next ones. The second test shows why the previous value is carried along:
 * a progress state with no earlier panel throws InvalidOperationException.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.MyAdmin.PilotUpdate;
using Xunit;

namespace Welletec.Pilot.Tests
{
    // MyAdmin (005): the update server's reports, turned into states by the listener, drive the update panel.
    public class MyAdminUpdatePanelTests
    {
        [Fact]
        public void Panel_follows_a_release_download_and_the_server_errors()
        {
            var listener = new UpdateServerListener();
            var events = new List<PilotUpdaterStateEventArgs>();
            // Two handlers on the same event: this one records the raw states, the next keeps
            // fields as the running panel and passes it back into GetFields each time.
            listener.PilotUpdaterStateChanged += (s, e) => events.Add(e);
            UpdateInfoPanelFields fields = null;
            listener.PilotUpdaterStateChanged += (s, e) => fields = PilotUpdateInfoPanelResolver.GetFields(e, fields);

            listener.NewReleaseAvailable();
            listener.DownloadStarted();
            listener.DownloadInProgress(40);
            // After a release, a download start and 40 percent, the panel is visible, flags the
            // release and shows the update in progress; the fields are compared as a whole, so any
            // other field set would fail this.
            Assert.Equal(new UpdateInfoPanelFields { IsInfoPanelVisible = true, IsReleaseAvailable = true, IsUpdateInProgress = true, UpdateProgress = 40 }, fields);

            listener.DownloadError(new Exception("1058"));
            Assert.True(fields.IsUpdateServerErrorOccurred);
            // A download error whose message is 1058 is shown with the not-installed-or-stopped
            // resource text rather than its own message.
            Assert.Equal(MyAdmin.Properties.Resources.PilotUpdaterNotInstalledOrStopped, fields.PilotUpdateErrorMessage);

            listener.UpdateServerError(new ArgumentNullException("versions"));
            // An ArgumentNullException from the update server is classed as a version file read
            // error.
            Assert.Equal(PilotUpdateState.VersionFileReadError, events[^1].State);
            listener.UpdateServerError(new TimeoutException("no answer"));
            // Any other server error shows its own message, and the earlier release and progress
            // flags are no longer on the panel.
            Assert.Equal(new UpdateInfoPanelFields { IsInfoPanelVisible = true, IsUpdateServerErrorOccurred = true, PilotUpdateErrorMessage = "no answer" }, fields);
        }

        [Fact]
        public void Download_progress_needs_the_previous_panel()
        {
            Assert.Throws<InvalidOperationException>(() =>
                PilotUpdateInfoPanelResolver.GetFields(new PilotUpdaterStateEventArgs(PilotUpdateState.DownloadInProgress, 5), null));
        }
    }
}
