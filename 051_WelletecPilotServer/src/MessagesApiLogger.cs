/*
 * Decorates a messages API so that every failing call is logged and reaches callers as one of a
 * few exception types. Each public member hands its inner call as a lambda to SafeCallAsync or
 * SafeCallReturnAsync, which await it and translate failures. UnauthorizedAccessException and
 * PilotServerException are logged and rethrown as the same object. NpgsqlException and anything
 * else are logged and replaced by a PilotServerException carrying only the original message.
 * Successful results pass through unchanged.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;
using log4net;
using Npgsql;

namespace Welletec.Pilot.Server
{
    internal class MessagesApiLogger : IMessagesAsyncApi
    {
        private readonly IMessagesAsyncApi _messagesApi;
        private readonly ILog _logger;

        public MessagesApiLogger(IMessagesAsyncApi messagesApi, ILog logger)
        {
            _messagesApi = messagesApi;
            _logger = logger;
        }

        /// <summary>
        /// The specific catch clauses must come before the catch-all Exception. For example, an
        /// InvalidOperationException from the inner call is logged with its exception object, and
        /// the caller receives a PilotServerException with the same message but not the original
        /// type or inner exception. Each log entry starts with the name of the method one frame up
        /// the stack trace taken inside the catch block.
        /// </summary>
        private async Task<T> SafeCallReturnAsync<T>(Func<Task<T>> action)
        {
            try
            {
                return await action.Invoke();
            }
            catch (UnauthorizedAccessException exception)
            {
                // Here the exception is joined into the message text rather than passed as
                // log4net's exception argument.
                _logger.Error(new StackTrace().GetFrame(1).GetMethod().Name + " " + exception);
                throw exception;
            }
            catch (PilotServerException exception)
            {
                _logger.Error(new StackTrace().GetFrame(1).GetMethod().Name + " " + exception);
                throw exception;
            }
            catch (NpgsqlException exception)
            {
                // Database errors never leave this class as NpgsqlException, so callers do not see
                // the driver type.
                _logger.Error(new StackTrace().GetFrame(1).GetMethod().Name, exception);
                throw new PilotServerException(exception.Message);
            }
            catch (Exception exception)
            {
                _logger.Error(new StackTrace().GetFrame(1).GetMethod().Name, exception);
                throw new PilotServerException(exception.Message);
            }
        }

        /// <summary>
        /// Applies the same translation as SafeCallReturnAsync to calls with no result, and both
        /// must change together to keep error handling uniform.
        /// </summary>
        private async Task SafeCallAsync(Func<Task> action)
        {
            try
            {
                await action.Invoke();
            }
            catch (UnauthorizedAccessException exception)
            {
                _logger.Error(new StackTrace().GetFrame(1).GetMethod().Name + " " + exception);
                throw exception;
            }
            catch (PilotServerException exception)
            {
                _logger.Error(new StackTrace().GetFrame(1).GetMethod().Name + " " + exception);
                throw exception;
            }
            catch (NpgsqlException exception)
            {
                _logger.Error(new StackTrace().GetFrame(1).GetMethod().Name, exception);
                throw new PilotServerException(exception.Message);
            }
            catch (Exception exception)
            {
                _logger.Error(new StackTrace().GetFrame(1).GetMethod().Name, exception);
                throw new PilotServerException(exception.Message);
            }
        }

        /// <summary>
        /// Each member below only forwards to the inner API through one of the two wrappers, and a
        /// new member needs the same wrapping to get logging and exception translation.
        /// </summary>
        public Task OpenAsync(int maxNotificationCount, DateTime selectFromDate)
        {
            return SafeCallAsync(() => _messagesApi.OpenAsync(maxNotificationCount, selectFromDate));
        }

        public Task<DateTime> SendMessageAsync(DMessage message)
        {
            return SafeCallReturnAsync(() => _messagesApi.SendMessageAsync(message));
        }

        public Task<DMessageSearchResult> SearchMessagesAsync(DMessageSearchDefinition searchDefinition)
        {
            return SafeCallReturnAsync(() => _messagesApi.SearchMessagesAsync(searchDefinition));
        }

        /// <summary>
        /// The default of true for skipObjectRelated applies only to callers of this class; the
        /// value is passed on to the inner API as given.
        /// </summary>
        public Task<List<NotifiableDChatInfo>> GetNotifiableChatsAsync(int personId, DateTime fromDateTimeServer, DateTime toDateTimeServer, int topN, bool skipObjectRelated = true)
        {
            return SafeCallReturnAsync(() => _messagesApi.GetNotifiableChatsAsync(personId, fromDateTimeServer, toDateTimeServer, topN, skipObjectRelated));
        }

        public Task<List<DChatInfo>> GetChatsAsync(int personId, DateTime fromDateTimeServer, DateTime toDateTimeServer, int topN, bool skipObjectRelated = true)
        {
            return SafeCallReturnAsync(() => _messagesApi.GetChatsAsync(personId, fromDateTimeServer, toDateTimeServer, topN, skipObjectRelated));
        }

        public Task<NotifiableDChatInfo> GetNotifiableChatAsync(Guid chatId)
        {
            return SafeCallReturnAsync(() => _messagesApi.GetNotifiableChatAsync(chatId));
        }

        public Task<DChatInfo> GetChatAsync(Guid chatId)
        {
            return SafeCallReturnAsync(() => _messagesApi.GetChatAsync(chatId));
        }

        public Task<DChatInfo> GetPersonalChatAsync(int personId)
        {
            return SafeCallReturnAsync(() => _messagesApi.GetPersonalChatAsync(personId));
        }

        public Task<NotifiableDChatInfo> GetNotifiablePersonalChatAsync(int personId)
        {
            return SafeCallReturnAsync(() => _messagesApi.GetNotifiablePersonalChatAsync(personId));
        }

        public Task<DMessage> GetChatCreationMessageAsync(Guid chatId)
        {
            return SafeCallReturnAsync(() => _messagesApi.GetChatCreationMessageAsync(chatId));
        }

        public Task<List<DChatMember>> GetChatMembersAsync(Guid chatId, DateTime fromDateUtc)
        {
            return SafeCallReturnAsync(() => _messagesApi.GetChatMembersAsync(chatId, fromDateUtc));
        }

        /// <summary>
        /// This overload always asks the inner API for descending order by passing true.
        /// </summary>
        public Task<Tuple<List<DMessage>, int>> GetMessagesAsync(Guid chatId, DateTime dateFromUtc, DateTime dateToUtc, int maxNumber)
        {
            return SafeCallReturnAsync(() => _messagesApi.GetMessagesAsync(chatId, dateFromUtc, dateToUtc, maxNumber, true));
        }

        public Task<Tuple<List<DMessage>, int>> GetMessagesAsync(Guid chatId, DateTime dateFromUtc, DateTime dateToUtc, int maxNumber, bool descendingOrder)
        {
            return SafeCallReturnAsync(() => _messagesApi.GetMessagesAsync(chatId, dateFromUtc, dateToUtc, maxNumber, descendingOrder));
        }

        public Task<DMessage> GetLastUnreadMessageAsync(Guid chatId)
        {
            return SafeCallReturnAsync(() => _messagesApi.GetLastUnreadMessageAsync(chatId));
        }

        public Task TypingMessageAsync(Guid chatId)
        {
            return SafeCallAsync(() => _messagesApi.TypingMessageAsync(chatId));
        }

        public Task<List<DMessage>> GetMessagesWithAttachmentsAsync(Guid chatId, DateTime fromServerDateUtc, DateTime toServerDateUtc, int pageSize)
        {
            return SafeCallReturnAsync(() => _messagesApi.GetMessagesWithAttachmentsAsync(chatId, fromServerDateUtc, toServerDateUtc, pageSize));
        }

        public Task<List<NotifiableDChatInfo>> GetRelatedChatsAsync(int personId, Guid objectId, ChatRelationType type)
        {
            return SafeCallReturnAsync(() => _messagesApi.GetRelatedChatsAsync(personId, objectId, type));
        }

        public Task<bool> CheckIsOnlineAsync(int personId)
        {
            return SafeCallReturnAsync(() => _messagesApi.CheckIsOnlineAsync(personId));
        }

        public Task<DMessage> GetThirdPartyMessageAsync(string thirdPartyInfo)
        {
            return SafeCallReturnAsync(() => _messagesApi.GetThirdPartyMessageAsync(thirdPartyInfo));
        }

        public Task<DMessage> GetMessageAsync(Guid messageId)
        {
            return SafeCallReturnAsync(() => _messagesApi.GetMessageAsync(messageId));
        }
    }
}
