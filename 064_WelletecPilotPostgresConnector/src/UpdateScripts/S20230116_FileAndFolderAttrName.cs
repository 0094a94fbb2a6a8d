using Npgsql;
using System.Threading.Tasks;

namespace Welletec.Pilot.PostgresConnector.UpdateScripts;

// from SQLiteConnector: ((20230116 / 17): from 20230116 on we should remove all attribute labels without their names (resulting from a bug)
internal class S20230116_FileAndFolderAttrName : DatabaseUpdateScript
{
    /// <summary>
    /// Only moves the recorded version forward; this store needs no data change for this step.
    /// </summary>
    public override int PragmaToVersion => 20230116;

    public override Task UpdateAsync(NpgsqlConnection connection)
    {
        return Task.CompletedTask;
    }
}
