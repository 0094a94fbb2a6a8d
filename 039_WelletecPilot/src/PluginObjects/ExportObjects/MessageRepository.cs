/*
 * Exports the chat message repository to MEF and serves it from the plugin projections repository.
 * Loading chats, members and messages, and subscribing to chat and message streams, return the
 * repository's tasks and observables unchanged. Sending is the one call that adapts a synchronous
 * method to the task-based interface.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Data;

namespace Welletec.Pilot.PluginObjects.ExportObjects
{
  [Export(typeof(IMessagesRepository))]
  class MessageRepository : MarshalByRefObject, IMessagesRepository
  {
    private readonly IPluginProjectionsRepository _repository;
    public MessageRepository(IPluginProjectionsRepository repository)
    {
      _repository = repository;
    }

    public Task<IReadOnlyList<IChatMessage>> LoadMessagesAsync(Guid chatId, DateTime dateFromUtc, DateTime dateToUtc, int maxNumber)
    {
      return _repository.LoadMessagesAsync(chatId, dateFromUtc, dateToUtc, maxNumber);
    }

    public Task<IReadOnlyList<IChatMember>> LoadChatMembersAsync(Guid chatId, DateTime dateFromUtc)
    {
      return _repository.LoadChatMembersAsync(chatId, dateFromUtc);
    }

    public Task SendMessageAsync(IChatMessage message)
    {
      // SendMessage runs before the task is returned, so any exception it throws reaches the
      // caller directly instead of faulting the returned task.
      _repository.SendMessage(message);
      return Task.CompletedTask;
    }

    public Task<IChat> LoadChatAsync(Guid id)
    {
      return _repository.LoadChatAsync(id);
    }

    /// <summary>
    /// When the caller omits skipObjectRelated, true is passed on.
    /// </summary>
    public Task<IReadOnlyList<IChatInfo>> LoadChatsAsync(DateTime next, int count, bool skipObjectRelated = true)
    {
      return _repository.LoadChatsAsync(next, count, skipObjectRelated);
    }

    public IObservable<IChatInfo> SubscribeChats()
    {
      return _repository.SubscribeChats();
    }

    public IObservable<IChatMessage> SubscribeChatMessages()
    {
      return _repository.SubscribeChatMessages();
    }
  }
}
