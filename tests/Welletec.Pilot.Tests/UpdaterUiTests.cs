using System;
using System.IO;
using Welletec.Pilot.Updater.UI;
using Xunit;

namespace Welletec.Pilot.Tests
{
    /// <summary>
    /// How the updater's progress window (021) reads an installation's end: the result the
    /// installer's log gives last, and the text of its exit code.
    /// </summary>
    public class UpdaterUiTests
    {
        [Fact]
        public void LastResultOfTheLogAndItsMeaning()
        {
            var log = Path.GetTempFileName();
            try
            {
                File.WriteAllLines(log, new[]
                {
                    "MSI (s) (10:14) [12:00:01:000]: MainEngineThread is returning 0",
                    "Action ended 12:00:02: INSTALL. Return value 3.",
                    "MSI (s) (10:14) [12:00:03:000]: MainEngineThread is returning 1603",
                    "=== Logging stopped ===",
                });
                var result = new MsiLogFileReader(log).GetInstallationResult();

                Assert.Equal("1603", result);
                Assert.Equal("A fatal error occurred during installation.", MsiErrorCodes.GetErrorMessage(result));
            }
            finally
            {
                File.Delete(log);
            }

            // no log counts as success; an unlisted code is named by its number
            Assert.Equal("0", new MsiLogFileReader(log).GetInstallationResult());
            Assert.Equal("Windows Installer error 1234.", MsiErrorCodes.GetErrorMessage("1234"));
        }
    }
}
