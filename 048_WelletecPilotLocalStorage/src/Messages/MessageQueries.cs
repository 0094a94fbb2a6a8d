/*
 * Wraps each SQLite statement the local message store needs in a small class that builds one
 * command and its parameter objects in the constructor, then rebinds values and executes it on
 * every call. The writers upsert messages and chat members with REPLACE and add serialized unsent
 * messages with INSERT. The readers load one message by id, pages of a chat's messages by server
 * or local time, counts, related messages, chat members and pending unsent messages. Row-to-object
 * mapping is shared through the static GetMessage helpers, whose column names must match the names
 * or aliases each query selects. Because parameter values live in fields and are overwritten per
 * call, calls on one instance must not interleave.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using Welletec.Pilot.Core.Messages;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Transport;

namespace Welletec.Pilot.LocalStorage.Messages
{
    /// <summary>
    /// Writes a DMessage into the messages table, creating the row or replacing the existing one;
    /// one instance is reused for many updates on the connection it was built with.
    /// </summary>
    class MessageUpdater : IDisposable
    {
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramId;
        private readonly SQLiteParameter _paramData;
        private readonly SQLiteParameter _paramCreator;
        private readonly SQLiteParameter _paramDateTimeServer;
        private readonly SQLiteParameter _paramDateTimeLocal;
        private readonly SQLiteParameter _paramChat;
        private readonly SQLiteParameter _paramRelatedMessage;
        private readonly SQLiteParameter _paramType;

        public MessageUpdater(SQLiteConnection connection)
        {
            // REPLACE is SQLite's INSERT OR REPLACE: a row that collides on a unique or primary
            // key is deleted and the new values inserted, so every column is overwritten, not
            // merged with the old row.
            _command = new SQLiteCommand(connection)
            {
                CommandText = "REPLACE INTO [messages] (id, data, creator_id, date_time_server_utc, date_time_local_utc, chat_id, related_message_id, type) "
                              + "VALUES (@id, @data, @creatorId, @dateTimeServer, @dateTimeLocal, @chatId, @relatedMessageId, @type);"
            };
            _paramId = new SQLiteParameter
            {
                DbType = DbType.Guid,
                ParameterName = "@id"
            };

            _paramData = new SQLiteParameter
            {
                DbType = DbType.Binary,
                ParameterName = "@data"
            };

            _paramCreator = new SQLiteParameter
            {
                DbType = DbType.Int32,
                ParameterName = "@creatorId"
            };

            _paramDateTimeServer = new SQLiteParameter
            {
                DbType = DbType.DateTime,
                ParameterName = "@dateTimeServer"
            };

            _paramDateTimeLocal = new SQLiteParameter
            {
                DbType = DbType.DateTime,
                ParameterName = "@dateTimeLocal"
            };

            _paramChat = new SQLiteParameter
            {
                DbType = DbType.Guid,
                ParameterName = "@chatId"
            };
            _paramRelatedMessage = new SQLiteParameter
            {
                DbType = DbType.Guid,
                ParameterName = "@relatedMessageId"
            };

            _paramType = new SQLiteParameter
            {
                DbType = DbType.Int16,
                ParameterName = "@type"
            };

            // Parameters are matched by the @ names in the command text, so the order of these Add
            // calls does not matter here, unlike the positional ? commands further down.
            _command.Parameters.Add(_paramId);
            _command.Parameters.Add(_paramData);
            _command.Parameters.Add(_paramCreator);
            _command.Parameters.Add(_paramDateTimeServer);
            _command.Parameters.Add(_paramDateTimeLocal);
            _command.Parameters.Add(_paramChat);          
            _command.Parameters.Add(_paramRelatedMessage);
            _command.Parameters.Add(_paramType);
        }

        /// <summary>
        /// Binds every column from obj and executes at once; no transaction is opened here, so
        /// grouping many updates into one transaction is up to the caller. A null obj throws before
        /// anything is written.
        /// </summary>
        public void Update(DMessage obj)
        {
            _paramId.Value = obj.Id;
            _paramData.Value = obj.Data;
            _paramCreator.Value = obj.CreatorId;
            _paramDateTimeServer.Value = obj.ServerDate;
            _paramDateTimeLocal.Value = obj.LocalDate;
            _paramChat.Value = obj.ChatId;
            // The readers accept NULL in this column and in the server date, reading both back
            // with `as`, so nullable values here round-trip as null.
            _paramRelatedMessage.Value = obj.RelatedMessageId;
            // Type is bound through an Int16 parameter; the readers turn it back into MessageType
            // with GetInt32 or Convert.ToInt32 followed by a cast.
            _paramType.Value = obj.Type;
            _command.ExecuteNonQuery();
        }

        /// <summary>
        /// Disposes only the command; the connection passed to the constructor stays open and
        /// remains the caller's to close.
        /// </summary>
        public void Dispose()
        {
            _command.Dispose();
        }
    }

    /// <summary>
    /// Loads a single message by its id and also provides the static mapper for queries that select
    /// the bare table column names.
    /// </summary>
    class MessageSelector : IDisposable
    {
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramId;

        public MessageSelector(SQLiteConnection connection)
        {
            // The single ? placeholder is positional, so it binds to the one parameter added
            // below.
            _command = new SQLiteCommand(connection)
            {
                CommandText = "SELECT data, creator_id, date_time_server_utc, date_time_local_utc, chat_id, related_message_id, type " +
                              "FROM [messages] WHERE id = ?"
            };
            _paramId = new SQLiteParameter { DbType = DbType.Guid };
            _command.Parameters.Add(_paramId);
        }

        /// <summary>
        /// Returns null when no row matches id. Only the first row is read, and Id is filled from
        /// the argument because the query does not select the id column.
        /// </summary>
        public DMessage Select(Guid id)
        {
            _paramId.Value = id;
            using (var reader = _command.ExecuteReader())
            {
                if (!reader.Read()) return null;
                // Index 6 is the type column in the SELECT list, where data is index 0. Reordering
                // the SELECT would make this read the wrong column, while the rest of the mapping
                // goes by name.
                var messageType = (MessageType)reader.GetInt32(6);

                // ServerDate and RelatedMessageId use `as`, so a database NULL arrives as DBNull
                // and becomes null. LocalDate, ChatId and CreatorId use hard casts and throw
                // InvalidCastException on NULL.
                var message = new DMessage
                {
                    Data = reader["data"] as byte[],
                    CreatorId = (int)reader["creator_id"],
                    ServerDate = reader["date_time_server_utc"] as DateTime?,
                    LocalDate = (DateTime)reader["date_time_local_utc"],
                    ChatId = (Guid)reader["chat_id"],
                    RelatedMessageId = reader["related_message_id"] as Guid?,
                    Type = messageType,
                    Id = id,
                };
                return message;
            }
        }

        /// <summary>
        /// Maps the current row by unaliased column names and leaves Id unset, so a caller such as
        /// RelatedMessageSelector must assign it. The row must contain data, creator_id, both date
        /// columns, chat_id, related_message_id and type.
        /// </summary>
        public static DMessage GetMessage(SQLiteDataReader reader)
        {
            var item = new DMessage
            {
                Data = reader["data"] as byte[],
                CreatorId = (int)reader["creator_id"],
                ServerDate = reader["date_time_server_utc"] as DateTime?,
                LocalDate = (DateTime)reader["date_time_local_utc"],
                ChatId = (Guid)reader["chat_id"],
                RelatedMessageId = reader["related_message_id"] as Guid?,
                Type = (MessageType)Convert.ToInt32(reader["type"])
            };
            return item;
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }

    /// <summary>
    /// Pages through a chat's messages by server timestamp within an exclusive date window, with a
    /// row limit and a chosen sort direction.
    /// </summary>
    class MessagesSelector : IDisposable
    {
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramChatId;
        private readonly SQLiteParameter _paramFromDate;
        private readonly SQLiteParameter _paramToDate;
        private readonly SQLiteParameter _paramLimit;
        /// <summary>
        /// Holds the SQL with a {0} slot for the sort direction. The full text is rebuilt on every
        /// Select because an ORDER BY direction cannot be a bound parameter.
        /// </summary>
        private readonly string _commandTextFormat;

        public MessagesSelector(SQLiteConnection connection)
        {
            // The left join on rejected rows plus `[unsent_messages].[id] is null` keeps a message
            // only if no rejected unsent_messages row shares its id; unsent rows that are not
            // rejected do not exclude it. Both date comparisons are strict, so rows exactly at
            // dateFrom or dateTo are left out, and rows with a NULL server time never match. The
            // type condition comes from MessageTypeHelper and is fixed when the instance is
            // constructed.
            _commandTextFormat = "select " +
                                 "messages.id as message_id, " +
                                 "messages.data as message_data, " +
                                 "messages.creator_id as message_creator_id, " +
                                 "messages.date_time_server_utc as message_server_time, " +
                                 "messages.date_time_local_utc as message_local_time, " +
                                 "messages.chat_id as message_chat_id, " +
                                 "messages.related_message_id as message_related_id, " +
                                 "messages.type as message_type " +
                                 "from [messages] left join " +
                                 "     [unsent_messages]" +
                                 "on      [unsent_messages].[id] = [messages].id and [unsent_messages].[is_rejected] = 1 " +
                                 "where    [chat_id] = @chatId " +
                                 "and ( " + MessageTypeHelper.GetTypesToLoadInSqlRequest("message_type") + ") " +
                                 "and [date_time_server_utc] > @dateFrom " +
                                 "and [date_time_server_utc] < @dateTo " +
                                 "and    [unsent_messages].[id] is null " +
                                 "order by [date_time_server_utc] {0} limit @limit";

            // CommandText is left unset here and assigned in Select, once the direction is known.
            _command = new SQLiteCommand(connection);

            _paramFromDate = new SQLiteParameter
            {
                DbType = DbType.DateTime,
                ParameterName = "@dateFrom"
            };

            _paramToDate = new SQLiteParameter
            {
                DbType = DbType.DateTime,
                ParameterName = "@dateTo"
            };

            _paramChatId = new SQLiteParameter()
            {
                DbType = DbType.Guid,
                ParameterName = "@chatId"
            };

            _paramLimit = new SQLiteParameter
            {
                DbType = DbType.Int32,
                ParameterName = "@limit"
            };

            _command.Parameters.Add(_paramChatId);
            _command.Parameters.Add(_paramFromDate);
            _command.Parameters.Add(_paramToDate);
            _command.Parameters.Add(_paramLimit);
        }

        /// <summary>
        /// Example: descendingOrder true with maxCount 20 yields the 20 messages with the latest
        /// server times strictly between the two dates, newest first. With maxCount 0 SQLite
        /// returns no rows, and a negative limit removes the cap. The list is empty, never null,
        /// when nothing matches.
        /// </summary>
        public List<DMessage> Select(Guid chatId, DateTime dateFromUtc, DateTime dateToUtc, int maxCount, bool descendingOrder)
        {
            _paramToDate.Value = dateToUtc;
            _paramFromDate.Value = dateFromUtc;
            _paramChatId.Value = chatId;
            _paramLimit.Value = maxCount;
            // The bool picks one of two fixed keywords, so the SQL text varies only between these
            // two forms.
            _command.CommandText = string.Format(_commandTextFormat, descendingOrder ? "desc" : "asc");
            var result = new List<DMessage>();
            using (var reader = _command.ExecuteReader())
            {
                while (reader.Read())
                {
                    var item = GetMessage(reader);
                    result.Add(item);
                }
            }
            return result;
        }

        public void Dispose()
        {
            _command.Dispose();
        }

        /// <summary>
        /// Maps rows from queries that alias columns with the message_ prefix. Unlike
        /// MessageSelector.GetMessage, it also reads the id, so its callers need no extra
        /// assignment.
        /// </summary>
        public static DMessage GetMessage(SQLiteDataReader reader)
        {
            var item = new DMessage
            {
                Id = (Guid)reader["message_id"],
                Data = reader["message_data"] as byte[],
                CreatorId = (int)reader["message_creator_id"],
                ServerDate = reader["message_server_time"] as DateTime?,
                LocalDate = (DateTime)reader["message_local_time"],
                ChatId = (Guid)reader["message_chat_id"],
                Type = (MessageType)Convert.ToInt32(reader["message_type"])
            };
            var relatedId = reader["message_related_id"];
            if (relatedId != null)
                item.RelatedMessageId = relatedId as Guid?;
            return item;
        }
    }

    /// <summary>
    /// Lists a chat's messages that have no server timestamp, windowed and sorted by local time,
    /// newest first.
    /// </summary>
    class LocalMessagesSelector : IDisposable
    {
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramChatId;
        private readonly SQLiteParameter _paramFromDate;
        private readonly SQLiteParameter _paramToDate;
        private readonly SQLiteParameter _paramLimit;

        public LocalMessagesSelector(SQLiteConnection connection)
        {
            // Unlike MessagesSelector, the type filter here is a fixed list of four literal
            // values, there is no join on rejected unsent rows, and the window is half-open: after
            // dateFrom and up to and including dateTo. The aliases match
            // MessagesSelector.GetMessage, which Select reuses.
            var commandTextFormat = "select " +
                                          "messages.id as message_id, " +
                                          "messages.data as message_data, " +
                                          "messages.creator_id as message_creator_id, " +
                                          "messages.date_time_server_utc as message_server_time, " +
                                          "messages.date_time_local_utc as message_local_time, " +
                                          "messages.chat_id as message_chat_id, " +
                                          "messages.related_message_id as message_related_id, " +
                                          "messages.type as message_type " +
                                          "from [messages] " +
                                          "where [chat_id] = @chatId " +
                                          "and ( " + "messages.[type] = 0 " +
                                          "or " + "messages.[type] = 5 " +
                                          "or " + "messages.[type] = 2 " +
                                          "or " + "messages.[type] = 4 " +
                                          ") " +
                                          "and [date_time_server_utc] is null " + "and [date_time_local_utc] > @dateFrom " +
                                          "and [date_time_local_utc] <= @dateTo " +
                                          "order by [date_time_local_utc] desc limit @limit";

            _command = new SQLiteCommand(connection) { CommandText = commandTextFormat };

            _paramFromDate = new SQLiteParameter
            {
                DbType = DbType.DateTime,
                ParameterName = "@dateFrom"
            };

            _paramToDate = new SQLiteParameter
            {
                DbType = DbType.DateTime,
                ParameterName = "@dateTo"
            };

            _paramChatId = new SQLiteParameter()
            {
                DbType = DbType.Guid,
                ParameterName = "@chatId"
            };

            _paramLimit = new SQLiteParameter
            {
                DbType = DbType.Int32,
                ParameterName = "@limit"
            };

            _command.Parameters.Add(_paramChatId);
            _command.Parameters.Add(_paramFromDate);
            _command.Parameters.Add(_paramToDate);
            _command.Parameters.Add(_paramLimit);
        }

        /// <summary>
        /// The sort is always descending by local time; with maxCount 10 the ten rows with the
        /// latest local times in the window come back, newest first. The list is empty when nothing
        /// matches.
        /// </summary>
        public List<DMessage> Select(Guid chatId, DateTime dateFromUtc, DateTime dateToUtc, int maxCount)
        {
            _paramToDate.Value = dateToUtc;
            _paramFromDate.Value = dateFromUtc;
            _paramChatId.Value = chatId;
            _paramLimit.Value = maxCount;
            var result = new List<DMessage>();
            using (var reader = _command.ExecuteReader())
            {
                while (reader.Read())
                {
                    // Reuses the aliased mapper; ServerDate comes back null for every row, since
                    // the query matches only NULL server times.
                    var item = MessagesSelector.GetMessage(reader);
                    result.Add(item);
                }
            }
            return result;
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }


    /// <summary>
    /// Counts a chat's messages whose server time is after dateFrom and up to and including dateTo.
    /// </summary>
    class MessagesCountSelector : IDisposable
    {
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramChatId;
        private readonly SQLiteParameter _paramFromDate;
        private readonly SQLiteParameter _paramToDate;

        public MessagesCountSelector(SQLiteConnection connection)
        {
            // This count applies no type filter and no rejected-unsent exclusion, and its upper
            // bound is inclusive, so it can differ from the number of rows MessagesSelector
            // returns for the same dates.
            _command = new SQLiteCommand(connection)
            {
                CommandText =
                    "select count(1) from [messages] where [chat_id] = @chatId and [date_time_server_utc] > @dateFrom and [date_time_server_utc] <= @dateTo"
            };

            _paramFromDate = new SQLiteParameter
            {
                DbType = DbType.DateTime,
                ParameterName = "@dateFrom"
            };

            _paramToDate = new SQLiteParameter
            {
                DbType = DbType.DateTime,
                ParameterName = "@dateTo"
            };

            _paramChatId = new SQLiteParameter()
            {
                DbType = DbType.Guid,
                ParameterName = "@chatId"
            };

            _command.Parameters.Add(_paramChatId);
            _command.Parameters.Add(_paramFromDate);
            _command.Parameters.Add(_paramToDate);
        }

        public void Dispose()
        {
            _command.Dispose();
        }

        /// <summary>
        /// count(1) always yields exactly one row, so the result of Read is not checked. The value
        /// is 0 when nothing matches.
        /// </summary>
        public int Select(Guid chatId, DateTime dateFromUtc, DateTime dateToUtc)
        {
            _paramToDate.Value = dateToUtc;
            _paramFromDate.Value = dateFromUtc;
            _paramChatId.Value = chatId;
            using (var reader = _command.ExecuteReader())
            {
                reader.Read();
                return reader.GetInt32(0);
            }
        }
    }

    /// <summary>
    /// Returns every message whose related_message_id equals the given id, of any type.
    /// </summary>
    class RelatedMessageSelector : IDisposable
    {
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramId;

        public RelatedMessageSelector(SQLiteConnection connection)
        {
            _command = new SQLiteCommand(connection)
            {
                CommandText = "SELECT id, data, creator_id, date_time_server_utc, date_time_local_utc, chat_id, related_message_id, type " +
                              "FROM [messages] WHERE related_message_id = ?"
            };
            _paramId = new SQLiteParameter { DbType = DbType.Guid };
            _command.Parameters.Add(_paramId);
        }

        /// <summary>
        /// The list is built in full before returning, so the reader is closed even if the caller
        /// never enumerates the result. An empty list means no related rows exist.
        /// </summary>
        public IEnumerable<DMessage> Select(Guid relateMessageId)
        {
            _paramId.Value = relateMessageId;
            var result = new List<DMessage>();
            using (var reader = _command.ExecuteReader())
            {
                while (reader.Read())
                {
                    var item = MessageSelector.GetMessage(reader);
                    // MessageSelector.GetMessage leaves Id unset, so it is copied from the id
                    // column this query selects first.
                    item.Id = (Guid)reader["id"];
                    result.Add(item);
                }
            }
            return result;
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }

    /// <summary>
    /// Finds the messages related to a given message, either of a fixed default set of types or of
    /// one type the caller names.
    /// </summary>
    class RelatedMessagesSelectorMessagesSelector : IDisposable
    {
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramMessageId;
        private readonly SQLiteParameter _paramType;

        public RelatedMessagesSelectorMessagesSelector(SQLiteConnection connection)
        {
            // When @type is NULL the filter falls back to the literal type values 3, 8 and 9;
            // otherwise only rows of exactly @type match. The WHERE clause refers to the alias
            // message_related_id, which SQLite resolves to messages.related_message_id.
            _command = new SQLiteCommand(connection)
            {
                CommandText = "select messages.id as message_id, messages.data as message_data, " +
                              "messages.creator_id as message_creator_id, " +
                              "messages.date_time_server_utc as message_server_time, " +
                              "messages.date_time_local_utc as message_local_time, " +
                              "messages.chat_id as message_chat_id, " +
                              "messages.related_message_id as message_related_id, " +
                              "messages.type as message_type " +
                              "from messages where "
                              + "((@type is null and (type = 3 or "
                              + "type = 8 or "
                              + "type = 9)) "
                              + "or type = @type) and message_related_id = @messageId"
            };

            _paramMessageId = new SQLiteParameter(DbType.Guid)
            {
                ParameterName = "@messageId"
            };

            _paramType = new SQLiteParameter(DbType.Int32)
            {
                ParameterName = "@type"
            };


            _command.Parameters.Add(_paramType);
            _command.Parameters.Add(_paramMessageId);
        }

        /// <summary>
        /// Example: Select(id) returns related messages of the three default types, while
        /// Select(id, t) returns only those of type t, even when t lies outside that default set.
        /// </summary>
        public List<DMessage> Select(Guid messageId, MessageType? type = null)
        {
            _paramMessageId.Value = messageId;
            if (type != null)
                _paramType.Value = (int)type;
            else
                _paramType.Value = null;
            var result = new List<DMessage>();
            using (var reader = _command.ExecuteReader())
            {
                while (reader.Read())
                {
                    var item = MessagesSelector.GetMessage(reader);
                    result.Add(item);
                }
            }
            return result;
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }

    /// <summary>
    /// Upserts one chat membership row with REPLACE, so all its flags and its update time are
    /// overwritten together.
    /// </summary>
    class ChatMemberUpdater : IDisposable
    {
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramChatId;
        private readonly SQLiteParameter _paramPersonId;
        private readonly SQLiteParameter _paramIsAdmin;
        private readonly SQLiteParameter _paramIsDeleted;
        private readonly SQLiteParameter _paramIsNotifiable;
        private readonly SQLiteParameter _paramDateUpdated;
        private readonly SQLiteParameter _paramIsViewerOnly;

        public ChatMemberUpdater(SQLiteConnection connection)
        {
            // The name @isViwerOnly is spelled identically here and in _paramIsViewerOnly's
            // ParameterName; both must change together or the value will not bind.
            _command = new SQLiteCommand(connection)
            {
                CommandText = "REPLACE INTO [chat_members] (chat_id, person_id, is_admin, is_deleted, is_notifiable, date_updated, is_viewer_only) " +
                              "VALUES (@chatId, @personId, @isAdmin, @isDeleted, @isNotifiable, @dateUpdated, @isViwerOnly)"
            };
            _paramChatId = new SQLiteParameter
            {
                DbType = DbType.Guid,
                ParameterName = "@chatId"
            };
            _paramPersonId = new SQLiteParameter
            {
                DbType = DbType.Int32,
                ParameterName = "@personId"
            };
            _paramIsAdmin = new SQLiteParameter
            {
                DbType = DbType.Boolean,
                ParameterName = "@isAdmin"
            };
            _paramIsDeleted = new SQLiteParameter
            {
                DbType = DbType.Boolean,
                ParameterName = "@isDeleted"
            };
            _paramIsNotifiable = new SQLiteParameter
            {
                DbType = DbType.Boolean,
                ParameterName = "@isNotifiable"
            };
            _paramDateUpdated = new SQLiteParameter
            {
                DbType = DbType.DateTime,
                ParameterName = "@dateUpdated"
            };
            _paramIsViewerOnly = new SQLiteParameter
            {
                DbType = DbType.Boolean,
                ParameterName = "@isViwerOnly"
            };

            _command.Parameters.Add(_paramChatId);
            _command.Parameters.Add(_paramPersonId);
            _command.Parameters.Add(_paramIsAdmin);
            _command.Parameters.Add(_paramIsDeleted);
            _command.Parameters.Add(_paramIsNotifiable);
            _command.Parameters.Add(_paramDateUpdated);
            _command.Parameters.Add(_paramIsViewerOnly);
        }

        /// <summary>
        /// Each call overwrites the shared parameter values and executes at once. DateUpdatedUtc is
        /// stored as given, and ChatMembersSelector filters on it.
        /// </summary>
        public void Update(DChatMember chatMember)
        {
            _paramChatId.Value = chatMember.ChatId;
            _paramPersonId.Value = chatMember.PersonId;
            _paramIsAdmin.Value = chatMember.IsAdmin;
            _paramIsDeleted.Value = chatMember.IsDeleted;
            _paramIsNotifiable.Value = chatMember.IsNotifiable;
            _paramDateUpdated.Value = chatMember.DateUpdatedUtc;
            _paramIsViewerOnly.Value = chatMember.IsViewerOnly;
            _command.ExecuteNonQuery();
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }

    /// <summary>
    /// Loads a chat's members whose update time is at or after a given date, optionally including
    /// members flagged as deleted.
    /// </summary>
    class ChatMembersSelector : IDisposable
    {
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramChatId;
        private readonly SQLiteParameter _paramFromDate;
        private readonly SQLiteParameter _paramWithDeleted;

        public ChatMembersSelector(SQLiteConnection connection)
        {
            // `@deleted = 1 or is_deleted = 0` makes the flag a switch: true returns every member,
            // false keeps only rows with is_deleted 0. The date bound is inclusive, so a member
            // updated exactly at dateFrom is returned.
            _command = new SQLiteCommand(connection)
            {
                CommandText = "select [chat_id], [person_id], [is_admin], [is_deleted], [is_notifiable], [date_updated], [is_viewer_only] from [chat_members] where chat_id = @chatId and @dateFrom <= [date_updated]" +
                              "and (@deleted = 1 or is_deleted = 0)"
        };

            _paramChatId = new SQLiteParameter
            {
                DbType = DbType.Guid,
                ParameterName = "@chatId"
            };
            _paramFromDate = new SQLiteParameter
            {
                DbType = DbType.DateTime,
                ParameterName = "@dateFrom"
            };
            _paramWithDeleted = new SQLiteParameter
        {
            DbType = DbType.Boolean,
            ParameterName = "@deleted"
        };

            _command.Parameters.Add(_paramChatId);
            _command.Parameters.Add(_paramFromDate);
            _command.Parameters.Add(_paramWithDeleted);
        }

        /// <summary>
        /// Example: withDeleted false and a dateFromUtc T return only the non-deleted members
        /// updated at or after T. The list is empty when nothing matches.
        /// </summary>
        public List<DChatMember> Select(Guid chatId, DateTime dateFromUtc, bool withDeleted = false)
        {
            _paramFromDate.Value = dateFromUtc;
            _paramChatId.Value = chatId;
            _paramWithDeleted.Value = withDeleted;
            var result = new List<DChatMember>();
            using (var reader = _command.ExecuteReader())
            {
                while (reader.Read())
                {
                    var item = new DChatMember
                    {
                        ChatId = (Guid)reader["chat_id"],
                        PersonId = Convert.ToInt32(reader["person_id"]),
                        IsAdmin = (bool) reader["is_admin"],
                        IsDeleted = (bool) reader["is_deleted"],
                        IsNotifiable = (bool) reader["is_notifiable"],
                        DateUpdatedUtc = (DateTime) reader["date_updated"],
                        IsViewerOnly = (bool) reader["is_viewer_only"]
                    };

                    result.Add(item);
                }
            }
            return result;
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }

    /// <summary>
    /// Reads the serialized payloads of unsent messages not marked rejected and turns each one back
    /// into a message.
    /// </summary>
    class UnsentMessagesSelector : IDisposable
    {
        private readonly SQLiteCommand _command;

        public UnsentMessagesSelector(SQLiteConnection connection)
        {
            _command = new SQLiteCommand(connection) {CommandText = "SELECT data FROM [unsent_messages] where [is_rejected] = 0"};
        }

        /// <summary>
        /// This is an iterator: the query runs only when enumeration starts, and the reader stays
        /// open until the loop ends or the enumerator is disposed. Callers should finish or dispose
        /// the enumeration before reusing this instance; enumerating twice runs the query twice.
        /// </summary>
        public IEnumerable<INMessage> Select()
        {
            using (SQLiteDataReader reader = _command.ExecuteReader())
            {
                while (reader.Read())
                    yield return Deserialize((byte[]) reader.GetValue(0));
            }
        }

        /// <summary>
        /// Deserializes into the concrete DMessage type and returns it as INMessage. The
        /// MemoryStream wraps the array without copying it and is disposed once decoding finishes.
        /// </summary>
        private INMessage Deserialize(byte[] bytes)
        {
            using (var stream = new System.IO.MemoryStream(bytes))
            {
                return ProtoSerializer.Deserialize<DMessage>(stream);
            }
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }

    /// <summary>
    /// Queues a message in unsent_messages, keyed by its id, with its Dto encoded as protobuf.
    /// </summary>
    class UnsentMessagesInserter : IDisposable
    {
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramId;
        private readonly SQLiteParameter _paramData;

        public UnsentMessagesInserter(SQLiteConnection connection)
        {
            // A plain INSERT, unlike the REPLACE writers, so is_rejected is not supplied here. The
            // two ? placeholders bind in the order the parameters are added: id, then data.
            _command = new SQLiteCommand(connection) { CommandText = "INSERT INTO [unsent_messages] (id, data) VALUES (?, ?)" };
            _paramId = new SQLiteParameter { DbType = DbType.Guid };
            _paramData = new SQLiteParameter { DbType = DbType.Binary };
            _command.Parameters.Add(_paramId);
            _command.Parameters.Add(_paramData);
        }

        /// <summary>
        /// Serializes message.Dto rather than the message itself, so UnsentMessagesSelector must
        /// decode that same shape.
        /// </summary>
        public void Insert(INMessage message)
        {
            _paramId.Value = message.Id;
            using (var stream = new System.IO.MemoryStream())
            {
                // The payload is fully encoded in memory before the command runs, so the database
                // sees one complete binary value per call.
                ProtoSerializer.Serialize(stream, message.Dto);
                stream.Position = 0;
                _paramData.Value = stream.ToArray();
            }
            _command.ExecuteNonQuery();
        }                       

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
