/*
 * Rewrites the search-criteria text stored on objects so that state names written after an
 * "→attribute <title>:" marker become the Guid of the matching user state. It first reads the
 * metadata and builds a map from each state attribute's title to the user states its state machine
 * can reach. It then walks the objects, and for each object of type id 1 that has a non-null value
 * under SEARCH_CRITERIA_ATTRIBUTE it rewrites the string with ReplaceUserState and saves the
 * object through ObjectUpdaterOld. The selectors share one connection pool built from the given
 * connection, and the updater uses the connection itself.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.Core.Utils;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.Server.Api.Contracts;

namespace Welletec.Pilot.Server.UpdateScripts
{
    class S20200217 : DatabaseUpdateScript
    {
        /// <summary>
        /// Key of the object attribute that holds the criteria string; the lookup on
        /// dObject.Attributes uses this whole string.
        /// </summary>
        private const string SEARCH_CRITERIA_ATTRIBUTE = "SearchCriteria 52F6E73A-D736-49CD-8807-5AD955506A37";
        /// <summary>
        /// Marker that comes before an attribute title in the criteria text; its arrow is a single
        /// char, so the marker is 11 chars long, and each title starts 11 chars after its match.
        /// </summary>
        private const string ATTRIBUTE_PREFIX = "→attribute ";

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

                // Keyed by the attribute Title, which is the text that follows the marker in the
                // criteria, not by Name; state attributes on different types with the same title
                // overwrite each other, and the last one read wins.
                var statesByAttribute = new Dictionary<string, IReadOnlyList<INUserState>>();
                foreach (var mType in metadata.Types)
                {
                    foreach (var mAttribute in mType.Attributes)
                    {
                        // Only state attributes whose Configuration parses as a Guid take part;
                        // that Guid is matched against the state machine ids, and any other
                        // attribute is skipped.
                        if (mAttribute.Type == MAttrType.attrState && Guid.TryParse(mAttribute.Configuration, out var stateMachineId))
                        {
                            var machine = metadata.StateMachines.FirstOrDefault(x => x.Id == stateMachineId);
                            if (machine != null)
                            {
                                // Collects the source state of every transition entry and each
                                // StateTo target, so a state is found even when it appears only as
                                // a target; the set drops repeats, and a null transition list
                                // still adds its source key.
                                var stateIds = new HashSet<Guid>();
                                foreach (var transitionKvp in machine.StateTransitions)
                                {
                                    stateIds.Add(transitionKvp.Key);
                                    if (transitionKvp.Value != null)
                                    {
                                        foreach (var transition in transitionKvp.Value)
                                            stateIds.Add(transition.StateTo);
                                    }
                                }

                                var states = new List<INUserState>();
                                foreach (var stateId in stateIds)
                                {
                                    // Ids with no matching entry in UserStates are dropped, so the
                                    // list can hold fewer states than the set has ids.
                                    var state = metadata.UserStates.FirstOrDefault(x => x.Id == stateId);
                                    if (state != null)
                                    {
                                        states.Add(state);
                                    }
                                }

                                statesByAttribute[mAttribute.Title] = states;
                            }
                        }
                    }
                }

                var objectsEnumerable = objectAllSelectorLimit.EnumerateToUpdate(guidsSelector);
                foreach (var dObject in objectsEnumerable)
                {
                    // Every object that passes this test is saved, even when ReplaceUserState
                    // finds nothing to change and returns the same string.
                    if (dObject.TypeId == 1 && dObject.Attributes.TryGetValue(SEARCH_CRITERIA_ATTRIBUTE, out var attributeValue) && attributeValue != null)
                    {
                        var newAttributeValue = ReplaceUserState(attributeValue.StrValue, statesByAttribute);
                        dObject.Attributes[SEARCH_CRITERIA_ATTRIBUTE] = (DValue)newAttributeValue;
                        await objectUpdater.UpdateAsync(dObject);
                    }
                }
            }
        }

        /// <summary>
        /// Finds every marker in the original input and, for each one, reads the title up to the
        /// next ':' and the value up to the next ';' or the end of the string. It replaces the
        /// trimmed value with the Guid of the first state of that title whose Name matches it.
        /// Example: "→attribute Status: Draft;" where Status has a state named "Draft" with id G.
        /// The title runs from index 11 to the ':' at 17, the value is " Draft", and the result is
        /// "→attribute Status: G;" with the leading space kept.
        /// </summary>
        internal static string ReplaceUserState(string input, IReadOnlyDictionary<string, IReadOnlyList<INUserState>> statesByAttribute)
        {
            var indexes = AllIndicesOf(input, ATTRIBUTE_PREFIX);
            var indexDelta = 0; // длина полученного состояния миниует длину названия состояния, из-за чего индексы рассинхронятся
            foreach (var index in indexes)
            {
                // The indexes were found on the unchanged string, so each earlier splice's length
                // change is added to reach the same marker in the current string.
                var newIndex = index + indexDelta;
                // The colon search starts at the marker, so a title ends at the first ':' after
                // it; a marker with no later colon is left as it is.
                var endIndex = input.IndexOf(':', newIndex);
                if (endIndex != -1)
                {
                    var attributeTitle = input.Substring(newIndex + ATTRIBUTE_PREFIX.Length, endIndex - newIndex - ATTRIBUTE_PREFIX.Length);
                    if (statesByAttribute.TryGetValue(attributeTitle, out var states))
                    {
                        var attributeValue = Substring(input, endIndex + 1, ';');
                        var trimmedAttributeValue = attributeValue.Trim();
                        // Exact, case-sensitive match of the state Name against the value with its
                        // surrounding whitespace removed.
                        var state = states.FirstOrDefault(x => x.Name == trimmedAttributeValue);
                        if (state != null)
                        {
                            // Replacing only the trimmed text keeps the spaces around it. In the
                            // example, " Draft" (6 chars) becomes " " plus the 36-char Guid text
                            // (37 chars).
                            var newAttributeValue = attributeValue.Replace(trimmedAttributeValue, state.Id.ToString());
                            // Splices the new value in place of the old one, which runs from just
                            // after the ':' for attributeValue.Length chars.
                            input = input.Substring(0, (endIndex + 1)) + newAttributeValue + input.Substring(endIndex + 1 + attributeValue.Length);

                            // In the example this adds 37 - 6 = 31, which moves every later marker
                            // 31 chars to the right.
                            indexDelta += (newAttributeValue.Length - attributeValue.Length);
                        }
                    }
                }
            }
            return input;
        }

        /// <summary>
        /// Returns the text from startIndex up to, but not including, the first stop char; if there
        /// is no stop char, it returns the rest of the string.
        /// </summary>
        private static string Substring(string input, int startIndex, char stop)
        {
            int index = input.IndexOf(stop, startIndex);

            if (index == -1)
                return input.Substring(startIndex);

            return input.Substring(startIndex, index - startIndex);
        }

        /// <summary>
        /// Returns the start index of each match in order. The search resumes after the end of each
        /// match, so matches never overlap: "→attribute " found at 0 resumes the search at 11.
        /// </summary>
        private static List<int> AllIndicesOf(string str, string value)
        {
            var indices = new List<int>();
            int index = 0;
            while(true)
            {
                index = str.IndexOf(value, index, StringComparison.InvariantCulture);
                if (index == -1)
                {
                    return indices;
                }
                indices.Add(index);
                index += value.Length;
            }
        }
    }
}
