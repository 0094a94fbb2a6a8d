/*
 * Reads all organisation units from [organisationunits] and decodes each blob into a
 * DOrganisationUnit. It serves callers that use the class directly as well as those that go
 * through IOrgUnitsSelector.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Transport;

namespace Welletec.Pilot.LocalStorage
{
    class OrganisationUnitSelector : IOrgUnitsSelector, IDisposable
    {
        private readonly SQLiteCommand _command;

        public OrganisationUnitSelector(SQLiteConnection connection)
        {
            _command = new SQLiteCommand(connection)
            {
                CommandText = "SELECT data FROM [organisationunits]"
            };
        }
        /// <summary>
        /// Unlike the lazy selectors, this reads every row into a list before returning, so the
        /// reader is already closed when the caller gets the result. An empty table gives an empty
        /// list.
        /// </summary>
        public IReadOnlyList<DOrganisationUnit> Select()
        {
            using (var reader = _command.ExecuteReader())
            {
                var units = new List<DOrganisationUnit>();
                while (reader.Read())
                {
                    var unit = Deserialize((byte[])reader.GetValue(0));
                    units.Add(unit);
                }
                return units;
            }
        }

        Task<IReadOnlyList<DOrganisationUnit>> IOrgUnitsSelector.SelectAsync()
        {
            // Runs the query synchronously on the calling thread and wraps the finished list,
            // copied once more by ToList, in a completed task.
            return Task.FromResult((IReadOnlyList<DOrganisationUnit>)Select().ToList());
        }

        private DOrganisationUnit Deserialize(byte[] bytes)
        {
            using (var stream = new MemoryStream(bytes))
            {
                return ProtoSerializer.Deserialize<DOrganisationUnit>(stream);
            }
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
