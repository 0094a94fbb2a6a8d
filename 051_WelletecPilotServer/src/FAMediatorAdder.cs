/*
 * Adds rows that link a file_id to an object_id and a fa_id in famediator. Both adders share one
 * parameter layout. FAMediatorFilesAdderBase binds three positional Guid parameters and runs its
 * command once per AddAsync call. The two subclasses differ only in how they handle a file_id that
 * is already present.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server
{
	internal class FAMediatorFilesAdderNonstrict : FAMediatorFilesAdderBase
	{
		/// <summary>
		/// OR IGNORE skips a row whose file_id, the primary key, already exists. Adding the same
		/// file again keeps its first mapping and raises no error.
		/// </summary>
		const string COMMAND = @"INSERT OR IGNORE INTO [famediator] (file_id, object_id, fa_id) VALUES (?, ?, ?)";
		public FAMediatorFilesAdderNonstrict(SQLiteConnection connection) : base(connection, COMMAND)
		{}
	}

	internal class FAMediatorFilesAdder : FAMediatorFilesAdderBase
	{
		/// <summary>
		/// A plain INSERT fails with a constraint error when the file_id already exists.
		/// </summary>
		const string COMMAND = @"INSERT INTO [famediator] (file_id, object_id, fa_id) VALUES (?, ?, ?)";

		public FAMediatorFilesAdder(SQLiteConnection connection) : base(connection, COMMAND)
		{}
	}

	internal class FAMediatorFilesAdderBase : DisposableCommandBase
    {
        private readonly SQLiteParameter _paramFileId;
        private readonly SQLiteParameter _paramObjectId;
        private readonly SQLiteParameter _paramToFaId;

        public FAMediatorFilesAdderBase(SQLiteConnection connection, string command) : base(connection, command)
        {
            _paramFileId = new SQLiteParameter { DbType = DbType.Guid };
            _paramObjectId = new SQLiteParameter { DbType = DbType.Guid };
            _paramToFaId = new SQLiteParameter { DbType = DbType.Guid };
            _command.Parameters.AddRange(new[] { _paramFileId, _paramObjectId, _paramToFaId });
        }

        public async Task AddAsync(Guid fileId, Guid objId, Guid toFaId)
        {
            (_paramFileId.Value, _paramObjectId.Value, _paramToFaId.Value) = (fileId, objId, toFaId);
            await _command.ExecuteNonQueryAsync();
        }
    }
}
