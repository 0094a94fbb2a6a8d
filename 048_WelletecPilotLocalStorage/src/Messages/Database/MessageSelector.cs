/*
 * Reads the blob in the reader's second column (index 1) and deserializes it with ProtoSerializer
 * into a DMessage; the cast requires that column to hold a byte array.
 */
using Welletec.Pilot.DataClasses;
using System.Data.SQLite;
using System.IO;
using Welletec.Pilot.Transport;

namespace Welletec.Pilot.LocalStorage.Messages.Database
{
    internal static class MessageSelector
    {
        public static DMessage GetMessage(SQLiteDataReader reader)
        {
            using (MemoryStream ms = new MemoryStream((byte[])reader.GetValue(1)))
            {
                return ProtoSerializer.Deserialize<DMessage>(ms);
            }
        }
    }
}
