/*
 * Wraps another IMessagesAsyncApi so that each call is forwarded unchanged and any failure is
 * logged before it reaches the caller. Each public method passes a lambda to SafeCallReturnAsync,
 * or to SafeCallAsync when the call returns no result. Those two helpers do all the error
 * handling. Access errors and exceptions that already have the server's own type are logged and
 * rethrown. Database errors and other unexpected exceptions are replaced by a PilotServerException
 * that carries only the original message. The wrapper keeps no state beyond the inner API and the
 * logger given to its constructor.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;
using log4net;
using Npgsql;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server
{
    internal class MessagesApiLogger : IMessagesAsyncApi
    {
        /// <summary>
        /// Inner implementation that receives every call; this wrapper adds only logging and
        /// exception translation on top of it.
        /// </summary>
        private readonly IMessagesAsyncApi _messagesApi;
        private readonly ILog _logger;

        public MessagesApiLogger(IMessagesAsyncApi messagesApi, ILog logger)
        {
            _messagesApi = messagesApi;
            _logger = logger;
        }

        /// <summary>
        /// Awaits the wrapped call and returns its result. The order of the catch clauses decides
        /// which exceptions pass through unchanged and which are replaced.
        /// </summary>
        private async Task<T> SafeCallReturnAsync<T>(Func<Task<T>> action)
        {
            try
            {
                // Because action is invoked inside the try, an exception thrown synchronously
                // before any Task exists is caught here, as is one raised while awaiting.
                return await action();
            }
            catch (UnauthorizedAccessException accessDeniedException) when (accessDeniedException is not PilotSecurityAccessDeniedException)
            {
                // The log prefix is the method name of the second frame of a stack trace captured
                // at this point, followed by the exception's full text. The filter above leaves
                // PilotSecurityAccessDeniedException to its own catch below.
                _logger.Error(new StackTrace().GetFrame(1).GetMethod().Name + " " + accessDeniedException);
                throw;
            }
            catch (PilotSecurityAccessDeniedException accessDeniedException)
            {
                // This entry is logged with a fixed "OpenDatabase: " prefix and only the exception
                // message, not the stack-frame name used by the other branches.
                _logger.Error("OpenDatabase: " + accessDeniedException.Message);
                // The caller receives the inner exception when there is one; otherwise the same
                // exception is thrown again, and because it is thrown through a variable its stack
                // trace restarts here.
                throw accessDeniedException.InnerException ?? accessDeniedException;
            }
            catch (PilotServerException pilotException)
            {
                // This branch comes before the general Exception branch, so an exception that is
                // already a PilotServerException is rethrown as is instead of being wrapped a
                // second time.
                _logger.Error(new StackTrace().GetFrame(1).GetMethod().Name + " " + pilotException);
                throw;
            }
            catch (NpgsqlException myEx)
            {
                // The Npgsql error is logged with its whole exception object. The caller gets only
                // a new PilotServerException built from its message, so the original type and
                // inner details survive only in the log.
                _logger.Error(new StackTrace().GetFrame(1).GetMethod().Name, myEx);
                throw new PilotServerException(myEx.Message);
            }
            catch (Exception ex)
            {
                // Catch-all: any other exception is logged and translated the same way as the
                // database branch above.
                _logger.Error(new StackTrace().GetFrame(1).GetMethod().Name, ex);
                throw new PilotServerException(ex.Message);
            }
        }

        /// <summary>
        /// Same scheme for calls without a result, with one difference. There is no separate branch
        /// for PilotSecurityAccessDeniedException, so it is not unwrapped here and goes to
        /// whichever catch below matches it first.
        /// </summary>
        private async Task SafeCallAsync(Func<Task> action)
        {
            try
            {
                await action();
            }
            catch (UnauthorizedAccessException accessDeniedException)
            {
                _logger.Error(new StackTrace().GetFrame(1).GetMethod().Name + " " + accessDeniedException);
                throw;
            }
            catch (PilotServerException pilotException)
            {
                _logger.Error(new StackTrace().GetFrame(1).GetMethod().Name + " " + pilotException);
                throw;
            }
            catch (NpgsqlException myEx)
            {
                _logger.Error(new StackTrace().GetFrame(1).GetMethod().Name, myEx);
                throw new PilotServerException(myEx.Message);
            }
            catch (Exception ex)
            {
                _logger.Error(new StackTrace().GetFrame(1).GetMethod().Name, ex);
                throw new PilotServerException(ex.Message);
            }
        }

        public Task OpenAsync(int maxNotificationCount, DateTime selectFromDate)
        {
            // The inner call returns a plain Task, so it goes through SafeCallAsync rather than
            // SafeCallReturnAsync.
            return SafeCallAsync(() =>
            {
                return _messagesApi.OpenAsync(maxNotificationCount, selectFromDate);
            });
        }

        public Task<DateTime> SendMessageAsync(DMessage message)
        {
            return SafeCallReturnAsync(() =>
            {
                // The returned DateTime is passed through untouched; only failures are changed by
                // the wrapper.
                return _messagesApi.SendMessageAsync(message);
            });
        }

        public Task<DMessageSearchResult> SearchMessagesAsync(DMessageSearchDefinition searchDefinition)
        {
            return SafeCallReturnAsync(() =>
            {
                return _messagesApi.SearchMessagesAsync(searchDefinition);
            });
        }

        public Task<List<NotifiableDChatInfo>> GetNotifiableChatsAsync(int personId, DateTime fromDateTimeServer, DateTime toDateTimeServer, int topN, bool skipObjectRelated = true)
        {
            return SafeCallReturnAsync(() =>
            {
                return _messagesApi.GetNotifiableChatsAsync(personId, fromDateTimeServer, toDateTimeServer, topN, skipObjectRelated);
            });
        }

        public Task<List<DChatInfo>> GetChatsAsync(int personId, DateTime fromDateTimeServer, DateTime toDateTimeServer, int topN, bool skipObjectRelated = true)
        {
            return SafeCallReturnAsync(() =>
            {
                return _messagesApi.GetChatsAsync(personId, fromDateTimeServer, toDateTimeServer, topN, skipObjectRelated);
            });
        }

        public Task<NotifiableDChatInfo> GetNotifiableChatAsync(Guid chatId)
        {
            return SafeCallReturnAsync(() =>
            {
                return _messagesApi.GetNotifiableChatAsync(chatId);
            });
        }

        public Task<DChatInfo> GetChatAsync(Guid chatId)
        {
            return SafeCallReturnAsync(() =>
            {
                return _messagesApi.GetChatAsync(chatId);
            });
        }

        public Task<DChatInfo> GetPersonalChatAsync(int personId)
        {
            return SafeCallReturnAsync(() =>
            {
                return _messagesApi.GetPersonalChatAsync(personId);
            });
        }

        public Task<NotifiableDChatInfo> GetNotifiablePersonalChatAsync(int personId)
        {
            return SafeCallReturnAsync(() =>
            {
                return _messagesApi.GetNotifiablePersonalChatAsync(personId);
            });
        }

        public Task<DMessage> GetChatCreationMessageAsync(Guid chatId)
        {
            return SafeCallReturnAsync(() =>
            {
                return _messagesApi.GetChatCreationMessageAsync(chatId);
            });
        }

        public Task<List<DChatMember>> GetChatMembersAsync(Guid chatId, DateTime fromDateUtc)
        {
            return SafeCallReturnAsync(() =>
            {
                return _messagesApi.GetChatMembersAsync(chatId, fromDateUtc);
            });
        }

        public Task<Tuple<List<DMessage>, int>> GetMessagesAsync(Guid chatId, DateTime dateFromUtc, DateTime dateToUtc, int maxNumber)
        {
            // The shorter overload sets descendingOrder to true before forwarding to the inner
            // five-argument overload.
            return SafeCallReturnAsync(() =>
            {
                return _messagesApi.GetMessagesAsync(chatId, dateFromUtc, dateToUtc, maxNumber, true);
            });
        }

        public Task<Tuple<List<DMessage>, int>> GetMessagesAsync(Guid chatId, DateTime dateFromUtc, DateTime dateToUtc, int maxNumber, bool descendingOrder)
        {
            return SafeCallReturnAsync(() =>
            {
                return _messagesApi.GetMessagesAsync(chatId, dateFromUtc, dateToUtc, maxNumber, descendingOrder);
            });
        }

        public Task<DMessage> GetLastUnreadMessageAsync(Guid chatId)
        {
            return SafeCallReturnAsync(() =>
            {
                return _messagesApi.GetLastUnreadMessageAsync(chatId);
            });
        }

        public Task TypingMessageAsync(Guid chatId)
        {
            // Uses SafeCallAsync like OpenAsync, because the inner call has no result.
            return SafeCallAsync(() =>
            {
                return _messagesApi.TypingMessageAsync(chatId);
            });
        }

        public Task<List<DMessage>> GetMessagesWithAttachmentsAsync(Guid chatId, DateTime fromServerDateUtc, DateTime toServerDateUtc, int pageSize)
        {
            return SafeCallReturnAsync(() =>
            {
                return _messagesApi.GetMessagesWithAttachmentsAsync(chatId, fromServerDateUtc, toServerDateUtc, pageSize);
            });
        }

        public Task<List<NotifiableDChatInfo>> GetRelatedChatsAsync(int personId, Guid objectId, ChatRelationType type)
        {
            return SafeCallReturnAsync(() =>
            {
                return _messagesApi.GetRelatedChatsAsync(personId, objectId, type);
            });
        }

        public Task<bool> CheckIsOnlineAsync(int personId)
        {
            return SafeCallReturnAsync(() =>
            {
                return _messagesApi.CheckIsOnlineAsync(personId);
            });
        }

        public Task<DMessage> GetThirdPartyMessageAsync(string thirdPartyInfo)
        {
            return SafeCallReturnAsync(() =>
            {
                return _messagesApi.GetThirdPartyMessageAsync(thirdPartyInfo);
            });
        }

        public Task<DMessage> GetMessageAsync(Guid messageId)
        {
            return SafeCallReturnAsync(() =>
            {
                return _messagesApi.GetMessageAsync(messageId);
            });
        }
    }
}
