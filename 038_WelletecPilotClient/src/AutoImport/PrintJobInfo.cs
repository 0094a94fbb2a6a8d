/*
 * Identifies a print job by id, computer, user and document name. The values are read-only after
 * construction, and Clone returns a new instance holding the same four values.
 */
using System;

namespace Welletec.Pilot.Client.AutoImport
{
    public class PrintJobInfo : ICloneable
    {
        public uint Id { get; private set; }
        public string Computer { get; private set; }
        public string User { get; private set; }
        public string Document { get; private set; }

        public PrintJobInfo(uint id, string computer, string user, string document)
        {
            Id = id;
            Computer = computer;
            User = user;
            Document = document;
        }

        public object Clone()
        {
            return new PrintJobInfo(Id, Computer, User, Document);
        }
    }
}
