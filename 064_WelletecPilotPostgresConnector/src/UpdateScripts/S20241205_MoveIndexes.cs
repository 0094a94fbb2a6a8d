/*
 * Moves the files of the configured index folder into a new .attrindex subfolder. The database
 * connection is not used, and a missing folder makes the script a no-op.
 */
using System.IO;
using System.Threading.Tasks;

namespace Welletec.Pilot.PostgresConnector.UpdateScripts
{
    internal class S20241205_MoveIndexes : DatabaseUpdateScript
    {
        private readonly string _indexFolder;

        public S20241205_MoveIndexes(string indexFolder)
        {
            _indexFolder = indexFolder;
        }

        public override int PragmaToVersion => 20241205;

        public override Task UpdateAsync(Npgsql.NpgsqlConnection connection)
        {
            if (!Directory.Exists(_indexFolder))
                return Task.CompletedTask;

            var subfolder = Path.Combine(_indexFolder, ".attrindex");
            Directory.CreateDirectory(subfolder);

            var directoryInfo = new DirectoryInfo(_indexFolder);
            // GetFiles lists only top-level files, so subdirectories, .attrindex included, stay
            // where they are. MoveTo throws if a file with the same name already exists in the
            // subfolder.
            foreach (var file in directoryInfo.GetFiles())
            {
                var newname = Path.Combine(subfolder, file.Name);
                file.MoveTo(newname);
            }

            return Task.CompletedTask;
        }
    }
}
