/*
 * Carries an indexing progress percentage and the database it concerns as event data, both fixed
 * at construction.
 */
using System;

namespace Welletec.Pilot.MyAdmin
{
    public class IndexingStateEventArgs : EventArgs
    {
        public IndexingStateEventArgs(int percent, string databaseName)
        {
            Percent = percent;
            DatabaseName = databaseName;
        }

        public int Percent { get; private set; }

        public string DatabaseName { get; private set; }
    }
}
