/*
 * Rewrites journal rows in user_actions whose additional_info blob uses an older protobuf layout.
 * One reader walks every row, and the event kind of each row picks a branch. GetAdditionalInfo
 * decodes the old blob into a private obsolete contract, and an UPDATE keyed by GetIdParameter
 * writes the result back on the same connection while the reader is still open. Attribute-change
 * rows get a re-encoded blob, object-state rows lose their blob and may change kind, and rows of
 * any other kind are left as they are.
 */
using System.Data.SQLite;
using System.Threading.Tasks;
using System.Collections.Generic;
using System;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using System.IO;
using System.Data;
using System.Linq;
using System.Data.Common;
using ProtoBuf;

namespace Welletec.Pilot.Server.UpdateScripts
{
    //We need to split value for AdditionalInfo in user_actions table, so we need to 
    //update script for user_actions table.
    class S20210920 : DatabaseUpdateScript
    {
        public override int PragmaToVersion => 20210920;

        /// <summary>
        /// Uses only the journal connection it is given.
        /// </summary>
        public override async Task UpdateJournalAsync(SQLiteConnection journalConnection)
        {
            using (var selectCommand = new SQLiteCommand(journalConnection)
            {
                CommandText = "SELECT [id],[event_kind],[additional_info] FROM [user_actions]"
            })
            using (var reader = await selectCommand.ExecuteReaderAsync())
            {
                while (await reader.ReadAsync())
                {
                    // event_kind is read as an integer and cast to the enum. Kinds other than the
                    // two tested below match neither branch and are not updated.
                    var eventKind = (EventKind)Convert.ToInt32(reader["event_kind"]);

                    if (eventKind == EventKind.AttributeChanging)
                    {
                        var oldValue = GetAdditionalInfo<ObsoleteDAttributeChangingAdditional>(reader);
                        var newValue = new DAttributeChangingAdditional();
                        var changes = new List<AttributeChangeData>();

                        // Each old name becomes one entry that carries only its Name; for example,
                        // names ["Title", "Code"] become two AttributeChangeData items with no
                        // other field set.
                        foreach (var attributeName in oldValue.AttributeNames)
                        {
                            var attributeChangeData = new AttributeChangeData() { Name = attributeName };
                            changes.Add(attributeChangeData);
                        }

                        newValue.AttributesChangeData = changes.ToArray();
                        byte[] newValueBytes;

                        using (var stream = new MemoryStream())
                        {
                            // The new contract is serialized to bytes so it can be bound as a BLOB
                            // parameter.
                            ProtoSerializer.Serialize(stream, newValue);

                            stream.Position = 0;
                            newValueBytes = stream.ToArray();
                        }

                        using (var updateCommand = new SQLiteCommand(journalConnection)
                        {
                            CommandText = "UPDATE [user_actions] SET [additional_info]=@additional_info WHERE [id]=@id"
                        })
                        {
                            var paramAdditionalInfo = new SQLiteParameter
                            {
                                DbType = DbType.Binary,
                                ParameterName = "@additional_info",
                                Value = newValueBytes
                            };
                            // The id is taken from the reader's current row, so the parameter has
                            // to be built before the next ReadAsync moves the reader on.
                            updateCommand.Parameters.Add(GetIdParameter(reader));
                            updateCommand.Parameters.Add(paramAdditionalInfo);

                            await updateCommand.ExecuteNonQueryAsync();
                        }
                    }
                    else if (eventKind == EventKind.ObjectStateChanging)
                    {
                        var oldValue = GetAdditionalInfo<ObsoleteDObjectStateAdditional>(reader);

                        // A state other than Alive turns the row into an AcceptObject event with
                        // no payload. An Alive row keeps its kind and only loses the blob.
                        if (oldValue.State != ObjectState.Alive) // old ObjectState.New
                        {
                            //Setting to NULL
                            using (var updateCommand = new SQLiteCommand(journalConnection)
                            {
                                CommandText = "UPDATE [user_actions] SET [additional_info]=NULL,[event_kind]=@event_kind WHERE [id]=@id"
                            })
                            {
                                var paramEventKind = new SQLiteParameter
                                {
                                    DbType = DbType.Int32,
                                    ParameterName = "@event_kind",
                                    Value = EventKind.AcceptObject
                                };
                                updateCommand.Parameters.Add(GetIdParameter(reader));
                                updateCommand.Parameters.Add(paramEventKind);

                                await updateCommand.ExecuteNonQueryAsync();
                            }
                        }
                        else
                        {
                            //Setting to NULL
                            using (var updateCommand = new SQLiteCommand(journalConnection)
                            {
                                CommandText = "UPDATE [user_actions] SET [additional_info]=NULL WHERE [id]=@id"
                            })
                            {
                                updateCommand.Parameters.Add(GetIdParameter(reader));

                                await updateCommand.ExecuteNonQueryAsync();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Decodes the additional_info bytes of the reader's current row into the requested
        /// contract type, and expects that column to hold bytes.
        /// </summary>
        private T GetAdditionalInfo<T>(DbDataReader reader)
        {
            var rawValue = (byte[])reader["additional_info"];
            T oldValue;

            using (var stream = new MemoryStream(rawValue))
            {
                oldValue = ProtoSerializer.Deserialize<T>(stream);
            }

            return oldValue;
        }

        private SQLiteParameter GetIdParameter(DbDataReader reader)
        {
            var parameter = new SQLiteParameter
            {
                DbType = DbType.UInt64,
                ParameterName = "@id",
                Value = reader["id"]
            };
            return parameter;
        }

        /// <summary>
        /// Private copy of the old payload layout; the ProtoMember number has to match the one the
        /// stored blobs were written with, or the old value would not be read back.
        /// </summary>
        [ProtoContract]
        private class ObsoleteDObjectStateAdditional
        {
            [ProtoMember(1)]
            public ObjectState State { get; set; }
        }

        [ProtoContract]
        private class ObsoleteDAttributeChangingAdditional
        {
            [ProtoMember(1)]
            public string[] AttributeNames { get; set; }
        }
    }
}
