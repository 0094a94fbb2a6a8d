using System.IO;
using System.Linq;
using System.Threading.Tasks;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using log4net.Repository.Hierarchy;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server;
using Welletec.Pilot.Server.Pipes;
using Xunit;

namespace Welletec.Pilot.Tests
{
    public sealed partial class ServerJobsTests
    {
        /// <summary>
        /// ServerAdmin's "-de DATABASE" over the admin pipe stops a launched database and detaches
        /// it: the server says so and lists it no more, nor does ServerAdmin's "-l"; the server's
        /// log holds no "not found" error (the stop's notices are handled before the database leaves
        /// the configuration).
        /// </summary>
        [Fact]
        public async Task ServerAdmin_detach_stops_a_launched_database_and_removes_it_from_the_server()
        {
            var admin = await LoginAdministratorAsync();
            const string database = "docs";
            await admin.CreateDatabase2Async(database, Path.Combine(_folder, "Databases"), new FileArchiveRecord(ArchiveFolder));
            Assert.Equal(DatabaseState.Launched, await WaitStartedAsync(admin, database));
            _factory.GetPipeServer().Start();

            var errors = new MemoryAppender { Threshold = Level.Error };
            var log = (Hierarchy)LogManager.GetRepository(typeof(PilotServiceFactory).Assembly);
            BasicConfigurator.Configure(log, errors);
            try
            {
                Assert.Equal(PipeResponces.DETACH_SUCCESS, SendAdminCommand(PipeCommandNames.DETACH_DATABASE_COMMAND_SHORT,
                    (PipeConstants.DB_NAME_PARAM, database), (PipeConstants.RESET_DATABASE_ID, string.Empty)));
                Assert.DoesNotContain(await admin.GetDatabaseInfoListAsync(), d => d.Name == database);
                Assert.DoesNotContain(database, SendAdminCommand(PipeCommandNames.LIST_DATABASES_COMMAND_SHORT));
                Assert.DoesNotContain(errors.GetEvents().Select(e => e.LoggerName + ": " + e.RenderedMessage + " " + e.GetExceptionString()),
                    e => e.Contains("not found"));
            }
            finally
            {
                log.Root.RemoveAppender(errors);
            }
        }
    }
}
