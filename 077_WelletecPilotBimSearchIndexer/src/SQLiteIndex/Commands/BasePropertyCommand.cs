/*
 * Holds the SQLite insert command and the four parameters shared by every typed property row:
 * element id, name id, category id and the empty flag. Subclasses set the command text and add
 * their own @value parameter. Each insert calls SetBaseValues and then executes, reusing the same
 * command and parameter objects for every row.
 */
using System;
using System.Data;
using System.Data.SQLite;

namespace Welletec.Pilot.Bim.Search.Indexer.SQLiteIndex.Commands
{
    public abstract class BasePropertyCommand
    {
        private readonly SQLiteParameter _paramNameId;
        private readonly SQLiteParameter _paramCategoryId;
        private readonly SQLiteParameter _paramElementId;
        private readonly SQLiteParameter _paramIsEmpty;

        protected readonly SQLiteCommand _command;

        protected BasePropertyCommand(SQLiteConnection connection)
        {
            _command = new SQLiteCommand(connection);

            _paramElementId = new SQLiteParameter { DbType = DbType.Int32, ParameterName = "@element_id" };
            _paramNameId = new SQLiteParameter { DbType = DbType.Int32, ParameterName = "@name_id" };
            _paramCategoryId = new SQLiteParameter { DbType = DbType.Int32, ParameterName = "@category_id" };
            _paramIsEmpty = new SQLiteParameter { DbType = DbType.Boolean, ParameterName = "@is_empty" };

            _command.Parameters.Add(_paramElementId);
            _command.Parameters.Add(_paramNameId);
            _command.Parameters.Add(_paramCategoryId);
            _command.Parameters.Add(_paramIsEmpty);
        }

        /// <summary>
        /// Overwrites the shared parameters in place. The values stay set until the next call, so a
        /// subclass must call this before every execute.
        /// </summary>
        public void SetBaseValues(int elementId, int name, int category, bool isEmpty)
        {
            _paramElementId.Value = elementId;
            _paramNameId.Value = name;
            _paramCategoryId.Value = category;
            _paramIsEmpty.Value = isEmpty;
        }
    }
}
