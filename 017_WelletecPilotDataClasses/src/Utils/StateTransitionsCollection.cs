/*
 * Keeps an ordered dictionary as a key list beside a Dictionary, so lookups go through the hash
 * while enumeration follows the list. Every mutator updates both together. XML reading walks the
 * State elements and stores each key's array, or null, through the indexer, and writing emits the
 * same shape. A written collection therefore reads back with the same keys, order and null
 * entries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Welletec.Pilot.DataClasses.Utils
{
    /// <summary>
    /// Transitions of a state machine keyed by source state, kept in insertion order. A key may
    /// map to null (a state without transitions). Written to configuration XML as
    /// &lt;State Id="..."&gt; elements holding MTransition elements.
    /// </summary>
    public class StateTransitionsCollection : IReadOnlyOrderedDictionary<Guid, MTransition[]>, IXmlSerializable
    {
        private const string STATE_ELEMENT = "State";
        private const string ID_ATTRIBUTE = "Id";
        private const string NULL_ATTRIBUTE = "IsNull";
        private static readonly XmlSerializer TransitionSerializer = new XmlSerializer(typeof(MTransition));

        /// <summary>
        /// Holds each key once, in insertion order, and must always contain the same keys as
        /// _items.
        /// </summary>
        private readonly List<Guid> _keys = new List<Guid>();
        private readonly Dictionary<Guid, MTransition[]> _items = new Dictionary<Guid, MTransition[]>();

        public int Count => _keys.Count;

        public IEnumerable<Guid> Keys => _keys;

        /// <summary>
        /// Looks up each key in list order; because the two collections hold the same keys, no
        /// lookup misses.
        /// </summary>
        public IEnumerable<MTransition[]> Values => _keys.Select(x => _items[x]);

        /// <summary>
        /// Setting an existing key keeps its position; a new key is appended.
        /// </summary>
        public MTransition[] this[Guid key]
        {
            // A missing key throws KeyNotFoundException; TryGetValue avoids that.
            get => _items[key];
            set
            {
                if (!_items.ContainsKey(key))
                    _keys.Add(key);
                _items[key] = value;
            }
        }

        /// <summary>
        /// Throws ArgumentException when the key is already present.
        /// </summary>
        public void Add(Guid key, MTransition[] transitions)
        {
            // Adding to the Dictionary first means a duplicate throws before _keys changes, so the
            // two stay in step.
            _items.Add(key, transitions);
            _keys.Add(key);
        }

        public bool Remove(Guid key)
        {
            if (!_items.Remove(key))
                return false;
            // List.Remove scans the list, so removal takes time linear in Count.
            _keys.Remove(key);
            return true;
        }

        public bool ContainsKey(Guid key) => _items.ContainsKey(key);

        public bool TryGetValue(Guid key, out MTransition[] value) => _items.TryGetValue(key, out value);

        public IEnumerator<KeyValuePair<Guid, MTransition[]>> GetEnumerator()
        {
            return _keys.Select(x => new KeyValuePair<Guid, MTransition[]>(x, _items[x])).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        XmlSchema IXmlSerializable.GetSchema() => null;

        void IXmlSerializable.ReadXml(XmlReader reader)
        {
            // Read before ReadStartElement, because afterwards the reader is past the wrapper and
            // the flag no longer describes it.
            var isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (isEmpty)
                return;

            reader.MoveToContent();
            while (reader.NodeType == XmlNodeType.Element)
            {
                // Unknown elements are skipped so that extra content does not stop reading.
                if (reader.LocalName != STATE_ELEMENT)
                {
                    reader.Skip();
                    reader.MoveToContent();
                    continue;
                }

                // A missing Id throws XmlException; a malformed one makes Guid.Parse throw
                // FormatException.
                var key = Guid.Parse(reader.GetAttribute(ID_ATTRIBUTE) ?? throw new XmlException("State element without Id"));
                // Only the exact text "true" counts, so "True" or "1" reads as not null.
                var isNull = reader.GetAttribute(NULL_ATTRIBUTE) == "true";
                var transitions = new List<MTransition>();
                var isStateEmpty = reader.IsEmptyElement;
                reader.ReadStartElement();
                if (!isStateEmpty)
                {
                    reader.MoveToContent();
                    while (reader.NodeType == XmlNodeType.Element)
                    {
                        // Children that the MTransition serializer does not recognise are skipped.
                        if (TransitionSerializer.CanDeserialize(reader))
                            transitions.Add((MTransition)TransitionSerializer.Deserialize(reader));
                        else
                            reader.Skip();
                        reader.MoveToContent();
                    }
                    reader.ReadEndElement();
                }

                // Through the indexer, a repeated Id replaces the earlier array but keeps its
                // first position; entries already present are not cleared before reading.
                this[key] = isNull ? null : transitions.ToArray();
                reader.MoveToContent();
            }
            reader.ReadEndElement();
        }

        void IXmlSerializable.WriteXml(XmlWriter writer)
        {
            var namespaces = new XmlSerializerNamespaces();
            // Mapping the empty prefix to the empty namespace stops XmlSerializer from adding xsi
            // and xsd declarations to each MTransition element.
            namespaces.Add(string.Empty, string.Empty);
            foreach (var pair in this)
            {
                writer.WriteStartElement(STATE_ELEMENT);
                writer.WriteAttributeString(ID_ATTRIBUTE, pair.Key.ToString());
                // Null is marked by IsNull with no children, while an empty array writes a bare
                // State element that reads back as an empty array, so the two stay distinct.
                if (pair.Value == null)
                    writer.WriteAttributeString(NULL_ATTRIBUTE, "true");
                else
                    foreach (var transition in pair.Value)
                        TransitionSerializer.Serialize(writer, transition, namespaces);
                writer.WriteEndElement();
            }
        }
    }
}
