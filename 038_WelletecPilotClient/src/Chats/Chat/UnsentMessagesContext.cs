/*
 * Keeps unsent chat drafts, the text and attachment ids for each chat id, as user-specific
 * settings. SettingsSerializer fills the map in the constructor through the TaskMessagesContext
 * setter and writes it back through the getter. Save and Remove change the map and persist it
 * straight away.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.Client.Chats.Chat
{
    public class UnsentMessagesContext : ISupportSettingsSerialization
    {
        private readonly Dictionary<Guid, Tuple<string, List<Guid>>> _taskMessagesContext = new Dictionary<Guid, Tuple<string, List<Guid>>>();

        public UnsentMessagesContext()
        {
            SettingsSerializer.Current.Restore(this);
        }

        /// <summary>
        /// Serialized form of the map. The chat id is stored in the MessageId field.
        /// </summary>
        [SerializableSetting(IsUserSpecific = true, Version = 1)]
        public List<TaskMessageS> TaskMessagesContext
        {
            get
            {
                return _taskMessagesContext.Select(
                                x => new TaskMessageS { MessageId = x.Key, Text = x.Value.Item1, Attachments = x.Value.Item2 })
                                .ToList();
            }
            set
            {
                // Merges rather than replaces: ids already in memory keep their current draft, and
                // only unknown ids are added.
                foreach (var taskMessage in value)
                {
                    if (!_taskMessagesContext.ContainsKey(taskMessage.MessageId))
                    {
                        _taskMessagesContext.Add(taskMessage.MessageId, new Tuple<string, List<Guid>>(taskMessage.Text, taskMessage.Attachments));
                    }
                }
            }
        }

        /// <summary>
        /// The serializer identifies these settings by the runtime type name.
        /// </summary>
        public string UniqueName => GetType().Name;

        public void FillDefaultValues(Dictionary<string, object> defaultValuesByName)
        {
        }

        public bool Convert(ref object value, int version)
        {
            // Returns false for every stored value; no version conversion is done.
            return false;
        }

        public Tuple<string, List<Guid>> Load(Guid chatId)
        {
            Tuple<string, List<Guid>> result;
            // Gives null when the chat has no draft.
            _taskMessagesContext.TryGetValue(chatId, out result);

            return result;
        }

        public void Remove(Guid chatId)
        {
            // Persists only when a draft was actually removed.
            if (_taskMessagesContext.ContainsKey(chatId))
            {
                _taskMessagesContext.Remove(chatId);
                SettingsSerializer.Current.Save(this);
            }
        }

        public void Save(Guid chatId, string message, List<Guid> attachments)
        {
            // Attachments must not be null, because Any would throw. A null or empty text with no
            // attachments counts as empty.
            bool isEmptyMessage = string.IsNullOrEmpty(message) && !attachments.Any();
            bool containsMessageForChat = _taskMessagesContext.ContainsKey(chatId);
            // An empty draft for a chat with nothing stored needs no write.
            if (isEmptyMessage && !containsMessageForChat)
            {
                return;
            }

            // Before the change, merges in stored drafts that are not yet in memory, so they
            // survive the save that follows. Drafts already in memory take priority.
            SettingsSerializer.Current.Restore(this);
            if (isEmptyMessage)
            {
                // Clearing a draft deletes the chat's entry instead of storing an empty one.
                _taskMessagesContext.Remove(chatId);
            }
            else
            {
                var newValue = new Tuple<string, List<Guid>>(message, attachments);
                if (_taskMessagesContext.ContainsKey(chatId))
                {
                    _taskMessagesContext[chatId] = newValue;
                }
                else
                {
                    _taskMessagesContext.Add(chatId, newValue);
                }
            }

            SettingsSerializer.Current.Save(this);
        }
    }
}
