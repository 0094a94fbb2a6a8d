using System;

namespace Welletec.Pilot.BimViewer.Tools
{
    /// <summary>
    /// An entry added to or removed from an ObservableDictionary.
    /// </summary>
    public class DictionaryChangedEventArgs<TKey, TValue> : EventArgs
    {
        public DictionaryChangedEventArgs(DictionaryChangeAction action, TKey key, TValue value)
        {
            Action = action;
            Key = key;
            Value = value;
        }

        public DictionaryChangeAction Action { get; }

        public TKey Key { get; }

        public TValue Value { get; }
    }
}
