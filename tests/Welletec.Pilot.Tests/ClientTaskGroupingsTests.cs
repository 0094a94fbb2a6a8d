/*
 * Exercises the task grouping settings. TaskGroupingsListSettings reads the value stored under one
 * key from a settings provider and parses its personal JSON and each common JSON into grouping
 * lists. It then invalidates the controller and subscribes itself for later changes. A Notify for
 * that key replaces both lists and invalidates again, while notifications for other keys change
 * nothing. The tests also cover the expanded-state manager, whose stored states fall back to a
 * default, and GroupingField equality, which looks only at the title.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Welletec.Pilot.Client.TasksNext;
using Welletec.Pilot.Client.TasksNext.TaskGroupings;
using Welletec.Pilot.Client.TasksNext.Utils;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Xunit;

namespace Welletec.Pilot.Tests
{
    // 038's task groupings: the stored task grouping setting (JSON lists of groupings, common ones
    // from the org units, personal ones of the person) becomes the groupings the task list offers,
    // and the list's controller rebuilds its views whenever the setting changes.
    public class ClientTaskGroupingsTests
    {
        private const string Key = "TasksGroupings";

        /// <summary>
        /// One grouping with two levels, the second sorting descending. Each field's AttributeType
        /// text is read into the MAttrType enum.
        /// </summary>
        private const string ByDeadline =
            "[{\"Title\":\"By deadline\",\"Levels\":[" +
            "{\"Name\":\"l1\",\"Ascending\":true,\"GroupingField\":{\"Title\":\"Deadline\",\"Name\":\"deadline\",\"LuceneName\":\"deadline_d\",\"AttributeType\":\"DateTime\"}}," +
            "{\"Name\":\"l2\",\"Ascending\":false,\"GroupingField\":{\"Title\":\"Executor\",\"Name\":\"executor\",\"LuceneName\":\"executor_o\",\"AttributeType\":\"OrgUnit\"}}]}]";

        private const string Mine = "[{\"Title\":\"Mine\",\"Levels\":[]}]";

        /// <summary>
        /// An in-memory provider: a missing key gives SettingValue.Null, and Subscribe records the
        /// listener whatever the key.
        /// </summary>
        private sealed class Settings : ISettingsProvider
        {
            public readonly Dictionary<string, ISettingValue> Values = new Dictionary<string, ISettingValue>();
            public readonly List<ISettingsListener> Listeners = new List<ISettingsListener>();
            public ISettingValue GetSettingValue(string key) => Values.TryGetValue(key, out var v) ? v : SettingValue.Null;
            public void Subscribe(string key, ISettingsListener listener) => Listeners.Add(listener);
            public void Unsubscribe(string key, ISettingsListener listener) => Listeners.Remove(listener);
            public void ChangePersonalSettingValue(string key, string value) { }
        }

        /// <summary>
        /// Counts InvalidateGroupings calls, so the tests can tell how often the groupings were
        /// rebuilt.
        /// </summary>
        private sealed class Controller : ITaskGroupingsController
        {
            public int Invalidated;
            public ObservableCollection<INextTaskGroupingItem> CommonGroupings { get; } = new ObservableCollection<INextTaskGroupingItem>();
            public ObservableCollection<INextTaskGroupingItem> PersonalGroupings { get; } = new ObservableCollection<INextTaskGroupingItem>();
            public INextTaskGroupingItem SelectedCommonGroupingItem => null;
            public INextTaskGroupingItem SelectedPersonalGroupingItem => null;
            public void InvalidateGroupings() => Invalidated++;
        }

        /// <summary>
        /// Builds a value with one personal JSON and any number of common ones, null entries
        /// included.
        /// </summary>
        private static SettingValue Value(string personal, params string[] common)
        {
            var value = new SettingValue { Personal = personal };
            value.Common.AddRange(common);
            return value;
        }

        [Fact]
        public void Stored_setting_gives_common_and_personal_groupings_and_changes_reach_the_controller()
        {
            var settings = new Settings();
            // The common part holds a null and one list. The null adds nothing, so a single common
            // grouping results.
            settings.Values[Key] = Value(Mine, null, ByDeadline);
            var controller = new Controller();

            var groupings = new TaskGroupingsListSettings(controller, settings, Key);

            var common = Assert.Single(groupings.CommonGroupings);
            Assert.Equal("By deadline", common.Title);
            var levels = common.Levels.ToList();
            Assert.Equal(new[] { "l1", "l2" }, levels.Select(l => l.Name));
            Assert.Equal(MAttrType.DateTime, levels[0].GroupingField.AttributeType);
            Assert.Equal("deadline_d", levels[0].GroupingField.LuceneName);
            Assert.True(levels[0].Ascending);
            Assert.False(levels[1].Ascending);
            Assert.Equal("Mine", Assert.Single(groupings.PersonalGroupings).Title);
            // Construction alone rebuilds the groupings once and registers the settings object
            // itself as the listener.
            Assert.Equal(1, controller.Invalidated);
            Assert.Same(groupings, Assert.Single(settings.Listeners));

            // The new value has no personal JSON, so the personal list empties. The common list is
            // replaced with the other grouping, and the controller is invalidated a second time.
            groupings.Notify(Key, Value(null, Mine));

            Assert.Equal("Mine", Assert.Single(groupings.CommonGroupings).Title);
            Assert.Empty(groupings.PersonalGroupings);
            Assert.Equal(2, controller.Invalidated);
        }

        [Fact]
        public void Other_keys_are_ignored_and_missing_or_empty_values_give_no_groupings()
        {
            var settings = new Settings();
            var controller = new Controller();
            // With no stored value both lists start empty, yet construction still invalidates
            // once.
            var groupings = new TaskGroupingsListSettings(controller, settings, Key);
            Assert.Empty(groupings.CommonGroupings);
            Assert.Empty(groupings.PersonalGroupings);

            // A notification for another key leaves both lists and the invalidation count
            // untouched.
            groupings.Notify("OtherKey", Value(Mine, ByDeadline));
            Assert.Empty(groupings.CommonGroupings);
            Assert.Equal(1, controller.Invalidated);

            // Empty strings and a null entry parse to no groupings, and so does the null value
            // below. The two notifications for the key bring the count from 1 to 3.
            groupings.Notify(Key, Value("", "", null));
            Assert.Empty(groupings.CommonGroupings);
            Assert.Empty(groupings.PersonalGroupings);

            groupings.Notify(Key, null);
            Assert.Empty(groupings.CommonGroupings);
            Assert.Equal(3, controller.Invalidated);
        }

        [Fact]
        public void Group_expanded_states_follow_the_default_until_stored_and_a_new_default_drops_them()
        {
            var states = new TaskGroupingsExpandedStateManager();
            // No state is kept for the empty key: below it still reads as the default false, as
            // does a key that was never set.
            states.SetGroupExpandedState("By deadline/Today", true);
            states.SetGroupExpandedState("", true);

            Assert.True(states.GetGroupExpandedState("By deadline/Today"));
            Assert.False(states.GetGroupExpandedState(""));
            Assert.False(states.GetGroupExpandedState("By deadline/Later"));

            // With the default now true, a stored false still overrides it, and an unknown key
            // reads true.
            states.UpdateDefaultState(true);
            states.SetGroupExpandedState("By deadline/Later", false);
            Assert.False(states.GetGroupExpandedState("By deadline/Later"));
            Assert.True(states.GetGroupExpandedState("By executor"));

            // Updating the default, even to the same value, drops the stored false, so the key
            // reads the new default.
            states.UpdateDefaultState(true);
            Assert.True(states.GetGroupExpandedState("By deadline/Later"));
        }

        [Fact]
        public void Grouping_fields_equal_by_title_are_found_in_a_set_whatever_their_type()
        {
            var stored = new GroupingField { Title = "Deadline", AttributeType = MAttrType.DateTime };
            var chosen = new GroupingField { Title = "Deadline", AttributeType = MAttrType.String };

            // Equal titles make the fields equal and give them the same hash, so the set finds the
            // field even though its type differs.
            Assert.Equal(stored, chosen);
            Assert.Contains(chosen, new HashSet<GroupingField> { stored });
        }
    }
}
