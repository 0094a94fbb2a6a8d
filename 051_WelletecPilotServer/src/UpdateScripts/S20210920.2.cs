/*
 * Rewrites the protobuf payloads of two event kinds in the journal's user_actions table, row by
 * row, while one reader walks the table. For AttributeChanging rows, the old list of attribute
 * names is decoded with a private contract. It is then re-encoded as DAttributeChangingAdditional,
 * with one AttributeChangeData per name and only Name filled. For ObjectStateChanged rows, the old
 * state is decoded to pick which UPDATE runs, and additional_info is set to NULL either way. Each
 * UPDATE is keyed by the id of the row the reader is on, through GetIdParameter, so every update
 * runs inside the read loop before the reader advances.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using ProtoBuf;

namespace Welletec.Pilot.Server.UpdateScripts
{
    class S20210920 : DatabaseUpdateScript
    {
        public override int PragmaToVersion
        {
            get
            {
                return 20210920;
            }
        }

        public override async Task UpdateJournalAsync(SQLiteConnection journalConnection)
        {
            var commandText = "SELECT [id],[event_kind],[additional_info] FROM [user_actions]";
            using (var selectCommand = new SQLiteCommand(journalConnection) { CommandText = commandText })
            using (var reader = await selectCommand.ExecuteReaderAsync())
            {
                while (await reader.ReadAsync())
                {
                    // event_kind is stored as an integer; Convert.ToInt32 accepts whichever
                    // numeric type the provider returns before the cast to the enum.
                    var eventKind = (EventKind)Convert.ToInt32(reader["event_kind"]);
                    if (eventKind == EventKind.AttributeChanging)
                    {
                        // Needs a non-NULL blob in additional_info, as GetAdditionalInfo casts it
                        // straight to byte[].
                        var obsoleteInfo = GetAdditionalInfo<ObsoleteDAttributeChangingAdditional>(reader);
                        var newInfo = new DAttributeChangingAdditional();

                        // Name order is kept: names [a, b] become AttributesChangeData [{Name=a},
                        // {Name=b}], and every other field of each entry stays at its default.
                        var newAttributeChangeData = new List<AttributeChangeData>();
                        foreach (var attributeName in obsoleteInfo.AttributeNames)
                        {
                            var newData = new AttributeChangeData() { Name = attributeName };
                            newAttributeChangeData.Add(newData);
                        }
                        newInfo.AttributesChangeData = newAttributeChangeData.ToArray();

                        byte[] additionalInfoBytes;
                        using (var stream = new MemoryStream())
                        {
                            // The new encoding replaces the old bytes of the same row, matched by
                            // id below.
                            ProtoSerializer.Serialize(stream, newInfo);
                            stream.Position = 0;
                            additionalInfoBytes = stream.ToArray();
                        }

                        var updateCommand = new SQLiteCommand(journalConnection)
                        {
                            CommandText = @"UPDATE [user_actions] SET [additional_info]=@additional_info WHERE [id]=@id"
                        };

                        using (updateCommand)
                        {
                            var additionalInfoParameter = new SQLiteParameter
                            {
                                DbType = DbType.Binary,
                                ParameterName = "@additional_info",
                                Value = additionalInfoBytes
                            };

                            // SQLite binds these by name, so the order of the two Add calls does
                            // not matter.
                            updateCommand.Parameters.Add(GetIdParameter(reader));
                            updateCommand.Parameters.Add(additionalInfoParameter);

                            await updateCommand.ExecuteNonQueryAsync();
                        }
                    }
                    else if (eventKind == EventKind.ObjectStateChanged)
                    {
                        var info = GetAdditionalInfo<ObsoleteDObjectStateAdditional>(reader);
                        // A state of Created leaves event_kind unchanged; any other state rewrites
                        // the row's kind to ObjectCreated. Both paths drop the payload.
                        if (info.State != ObjectState.Created)
                        {
                            var updateCommand = new SQLiteCommand(journalConnection)
                            {
                                CommandText = @"UPDATE [user_actions] SET [additional_info]=NULL,[event_kind]=@event_kind WHERE [id]=@id"
                            };

                            using (updateCommand)
                            {
                                var eventKindParameter = new SQLiteParameter
                                {
                                    DbType = DbType.Int32,
                                    ParameterName = "@event_kind",
                                    Value = EventKind.ObjectCreated
                                };

                                updateCommand.Parameters.Add(GetIdParameter(reader));
                                updateCommand.Parameters.Add(eventKindParameter);

                                await updateCommand.ExecuteNonQueryAsync();
                            }
                        }
                        else
                        {
                            var updateCommand = new SQLiteCommand(journalConnection)
                            {
                                CommandText = @"UPDATE [user_actions] SET [additional_info]=NULL WHERE [id]=@id"
                            };

                            using (updateCommand)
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
        /// Decodes the current row's additional_info blob as T. The cast needs a BLOB value: a NULL
        /// column comes back as DBNull, and casting that to byte[] throws InvalidCastException.
        /// </summary>
        private T GetAdditionalInfo<T>(System.Data.Common.DbDataReader reader)
        {
            T info;
            using (var stream = new MemoryStream((byte[])reader["additional_info"]))
            {
                info = ProtoSerializer.Deserialize<T>(stream);
            }
            return info;
        }

        private SQLiteParameter GetIdParameter(System.Data.Common.DbDataReader reader)
        {
            return new SQLiteParameter
            {
                DbType = DbType.UInt64,
                ParameterName = "@id",
                Value = reader["id"]
            };
        }

        /// <summary>
        /// Mirrors the old AttributeChanging payload; tag 1 must match the tag the stored bytes
        /// were written with, or AttributeNames is left unset.
        /// </summary>
        [ProtoContract]
        private class ObsoleteDAttributeChangingAdditional
        {
            [ProtoMember(1)]
            public string[] AttributeNames { get; set; }
        }

        /// <summary>
        /// Reads only tag 1 of the old object-state payload; the deserializer skips any other tags
        /// in the stored bytes.
        /// </summary>
        [ProtoContract]
        private class ObsoleteDObjectStateAdditional
        {
            [ProtoMember(1)]
            public ObjectState State { get; set; }
        }
    }
}
