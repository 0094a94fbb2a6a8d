/*
 * Holds the chat editor's user-scoped Markdown flag and recent emoji reactions in a single
 * instance. That instance restores saved values when created and saves through SettingsSerializer
 * on every property set. Static members wrap it, and recent reactions are stored as one
 * space-joined string that MessageReactions normalizes on every read.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.Client.Chats.Chat
{
    public class ChatEditorSettings : ISupportSettingsSerialization
    {
        const char RECENT_REACTIONS_SEPARATOR = ' ';

        private static readonly ChatEditorSettings Instance = new ChatEditorSettings();
        private bool _isMarkdownEnabled;
        private string _recentReactionsValue;

        /// <summary>
        /// Runs once, for the static Instance, so saved values replace field defaults before any
        /// static member reads them.
        /// </summary>
        private ChatEditorSettings()
        {
            SettingsSerializer.Current.Restore(this);
        }

        public static bool IsMarkdown
        {
            get { return Instance.IsMarkdownEnabled; }
            set { Instance.IsMarkdownEnabled = value; }
        }

        public static event EventHandler RecentReactionsChanged;

        /// <summary>
        /// A null stored value skips Split and passes null to NormalizeRecent.
        /// </summary>
        public static IReadOnlyList<string> RecentReactions => MessageReactions.NormalizeRecent(Instance.RecentReactionsValue?.Split(RECENT_REACTIONS_SEPARATOR));

        public static void PushRecentReaction(string emoji)
        {
            // Builds on the normalized list, so the stored string is rewritten in normalized form;
            // the setter saves it before the event fires with a null sender.
            var value = MessageReactions.PushRecent(RecentReactions, emoji);
            Instance.RecentReactionsValue = string.Join(RECENT_REACTIONS_SEPARATOR.ToString(), value);
            RecentReactionsChanged?.Invoke(null, EventArgs.Empty);
        }

        [SerializableSetting(StoreKind.User)]
        public string RecentReactionsValue
        {
            get { return _recentReactionsValue; }
            set
            {
                _recentReactionsValue = value;
                SettingsSerializer.Current.Save(this);
            }
        }

        [SerializableSetting(StoreKind.User)]
        public bool IsMarkdownEnabled
        {
            get { return _isMarkdownEnabled; }
            set
            {
                _isMarkdownEnabled = value;
                SettingsSerializer.Current.Save(this);
            }
        }

        public string UniqueName
        {
            get { return "ChatEditorSettings"; }
        }

        public void FillDefaultValues(Dictionary<string, object> defaultValuesByName)
        {
            defaultValuesByName["IsMarkdownEnabled"] = false;
            // Defaults use the same space-joined format that RecentReactions splits.
            defaultValuesByName[nameof(RecentReactionsValue)] = string.Join(RECENT_REACTIONS_SEPARATOR.ToString(), MessageReactions.DefaultRecentReactions);
        }

        public bool Convert(ref object value, int version)
        {
            return false;
        }
    }

}
