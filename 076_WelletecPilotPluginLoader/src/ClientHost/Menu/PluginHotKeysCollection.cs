/*
 * Collects hot key registrations as key, modifier and command id triples in the order they are
 * added. Duplicates are kept, and HotKeys returns the live list itself rather than a copy.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Welletec.Pilot.SDK.HotKey;

namespace Welletec.Pilot.PluginLoader.ClientHost.Menu
{
    public class PluginHotKeysCollection : IHotKeyCollection
    {
        private List<Tuple<Key, ModifierKeys, string>> _hotKeys = new List<Tuple<Key, ModifierKeys, string>>();

        public void Add(Key key, ModifierKeys modifierKeys, string commandId)
        {
            _hotKeys.Add(new Tuple<Key, ModifierKeys, string>(key, modifierKeys, commandId));
        }

        public List<Tuple<Key, ModifierKeys, string>> HotKeys => _hotKeys;
        /// <summary>
        /// Dispose does nothing, so the list can still be read after disposal.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
