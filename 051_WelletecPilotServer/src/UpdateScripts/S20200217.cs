/*
 * Converts state names in the search-criteria text of objects into state ids. It first reads the
 * metadata. For every UserState attribute whose configuration parses as a state machine id, it
 * collects the user states that appear in that machine's transitions, keyed by the attribute's
 * title. It then walks all objects through EnumerateToUpdate, rewrites the stored string with
 * ReplaceUserState and writes each touched object back through ObjectUpdaterOld on the main
 * connection. The selectors share a pool made from that same connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Server.Core.UpdateScripts.Utils;
using System.Data.SQLite;

namespace Welletec.Pilot.Server.UpdateScripts
{
    class S20200217 : DatabaseUpdateScript
    {
        public override int PragmaToVersion => 20200217;

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            var connectionPool = connection.AsConnectionPool();
            using (var metadataSelector = new MetadataSelector(connectionPool))
            using (var objectAllSelectorLimit = new ObjectsAllSelectorLimitOld(connectionPool))
            using (var guidsSelector = new ObjectsAllGuidsSelector(connectionPool))
            using (var objectUpdater = new ObjectUpdaterOld(connection))
            {
                var metadata = await metadataSelector.SelectAsync();
                // Keyed by Title, so when two attributes share a title, only the states of the
                // last one visited remain.
                var statesByAttribute = new Dictionary<string, IReadOnlyList<INUserState>>();
                foreach (var type in metadata.Types)
                {
                    foreach (var attribute in type.Attributes)
                    {
                        if (attribute.Type != MAttrType.UserState)
                            continue;

                        if (!Guid.TryParse(attribute.Configuration, out var stateMachineId))
                            continue;


                        var stateMachine = metadata.StateMachines.FirstOrDefault(x => x.Id == stateMachineId);
                        if (stateMachine == null)
                            continue;

                        // A set, because one state can be the source of one transition and the
                        // target of many; both sides are added, so states reached only as targets
                        // are included.
                        var stateIds = new HashSet<Guid>();
                        foreach (var pair in stateMachine.StateTransitions)
                        {
                            //state from
                            stateIds.Add(pair.Key);
                            if (pair.Value == null)
                                continue;
                            //state to
                            foreach (var transition in pair.Value)
                            {
                                stateIds.Add(transition.StateTo);
                            }
                        }

                        var states = new List<INUserState>();
                        foreach (var stateId in stateIds)
                        {
                            // State ids with no matching entry in UserStates are dropped instead
                            // of failing.
                            var state = metadata.UserStates.FirstOrDefault(x => x.Id == stateId);
                            if (state != null)
                                states.Add(state);
                        }

                        statesByAttribute[attribute.Title] = states;
                    }
                }

                foreach (var obj in objectAllSelectorLimit.EnumerateToUpdate(guidsSelector, CancellationToken.None))
                {
                    // Only objects whose TypeId is 1 are patched; an absent or null criteria
                    // attribute also skips the object.
                    if (obj.TypeId != 1)
                        continue;

                    if (!obj.Attributes.TryGetValue("SearchCriteria 52F6E73A-D736-49CD-8807-5AD955506A37", out var value))
                        continue;

                    if (value == null)
                        continue;

                    var patched = ReplaceUserState(value.StrValue, statesByAttribute);
                    obj.Attributes["SearchCriteria 52F6E73A-D736-49CD-8807-5AD955506A37"] = patched;
                    // Every matching object is written back, even when ReplaceUserState changed
                    // nothing.
                    await objectUpdater.UpdateAsync(obj);
                }
            }
        }

        /// <summary>
        /// For each "→attribute " marker, the text up to the next ':' is the attribute key, used
        /// untrimmed, and the text after it up to the next ';' or the end is the value. If the
        /// trimmed value equals a state name for that key, it becomes the state's Guid and the
        /// surrounding spaces are kept. Example: "→attribute Status: Open;" with a state named
        /// "Open" becomes "→attribute Status: " plus the 36-character Guid plus ";".
        /// </summary>
        internal static string ReplaceUserState(string input,
            IReadOnlyDictionary<string, IReadOnlyList<INUserState>> statesByAttribute)
        {
            var indexes = AllIndicesOf(input, "→attribute ");
            // Marker positions come from the original string, so delta holds how much earlier
            // replacements have lengthened or shortened it. Replacing " Open" (5 chars) with a
            // space and a 36-char Guid adds 32.
            int delta = 0;
            foreach (var index in indexes)
            {
                var inputIndex = index + delta;
                // With no ':' after the marker, the entry is left as is.
                var endOfAttributeKey = input.IndexOf(':', inputIndex);
                if (endOfAttributeKey == -1)
                    continue;

                var attributeKey = input.Substring(inputIndex + "→attribute ".Length,
                    endOfAttributeKey - inputIndex - "→attribute ".Length);
                if (!statesByAttribute.TryGetValue(attributeKey, out var states))
                    continue;

                var attributeValue = Substring(input, endOfAttributeKey + 1, ';');
                var trimmedAttributeValue = attributeValue.Trim();
                var foundState = states.FirstOrDefault(x => x.Name == trimmedAttributeValue);
                if (foundState != null)
                {
                    var replaced = attributeValue.Replace(trimmedAttributeValue, foundState.Id.ToString());
                    input = input.Substring(0, endOfAttributeKey + 1) + replaced +
                            input.Substring(endOfAttributeKey + 1 + attributeValue.Length);
                    delta += replaced.Length - attributeValue.Length;
                }
            }

            return input;
        }

        /// <summary>
        /// Returns the text from startIndex up to, but not including, the next stop character, or
        /// up to the end when there is none.
        /// </summary>
        private static string Substring(string input, int startIndex, char stop)
        {
            var index = input.IndexOf(stop, startIndex);
            if (index == -1)
                return input.Substring(startIndex);
            return input.Substring(startIndex, index - startIndex);
        }

        /// <summary>
        /// Collects start positions of non-overlapping matches, resuming after each match; with no
        /// match the list is empty.
        /// </summary>
        private static List<int> AllIndicesOf(string text, string value)
        {
            var indexes = new List<int>();
            int index = 0;

            while (true)
            {
                index = text.IndexOf(value, index, StringComparison.InvariantCulture);
                if (index == -1)
                    return indexes;

                indexes.Add(index);

                index += value.Length;
            }
        }
    }
}
