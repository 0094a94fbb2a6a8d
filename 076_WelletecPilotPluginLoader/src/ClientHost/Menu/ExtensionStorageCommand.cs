/*
 * Implements a storage menu command with a fixed id and name, plus a caption, 16x16 icon and
 * enabled flag that are set through properties. Every query ignores the paths or objects passed in
 * and returns those stored values, and visibility is always true. Both Invoke overloads wrap the
 * stored action in a new delegate, hand it to the dispatcher's BeginInvoke, and return null.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Common;
using Welletec.Pilot.VirtualFileSystem;
using Welletec.Pilot.VirtualFileSystem.Commands;

namespace Welletec.Pilot.PluginLoader.ClientHost.Menu
{
    public class ExtensionStorageCommand : IPilotStorageCommand
    {
        private readonly Guid _commandId;
        private readonly string _commandName;
        private readonly Action _action;
        private readonly IContextThreadDispatcher _dispatcher;
        /// <summary>
        /// The Caption property and GetCaption both read this field, so both return null until
        /// Caption is set.
        /// </summary>
        private string _displayName;
        private byte[] _icon;
        /// <summary>
        /// This is false by default, so both IsEnabled overloads report the command as disabled
        /// until IsEnabledFiled is set to true.
        /// </summary>
        private bool _isEnabled;

        public ExtensionStorageCommand(Guid commandId, string commandName, Action action, IContextThreadDispatcher dispatcher)
        {
            _commandId = commandId;
            _commandName = commandName;
            _action = action;
            _dispatcher = dispatcher;
        }

        public Guid CommandId => _commandId;

        public string CommandName => _commandName;

        public byte[] Icon
        {
            get { return _icon; }
            set { _icon = value; }
        }

        public string Caption
        {
            get { return _displayName; }
            set { _displayName = value; }
        }

        public bool IsEnabledFiled
        {
            get { return _isEnabled; }
            set { _isEnabled = value; }
        }

        public byte[] GetIcon16X16(IEnumerable<PathInfo> paths)
        {
            return _icon;
        }

        public string GetCaption(IEnumerable<PathInfo> paths)
        {
            return _displayName;
        }

        public bool IsEnabled(IEnumerable<PathInfo> paths)
        {
            return _isEnabled;
        }

        public bool IsEnabled(IEnumerable<Welletec.Pilot.ProjectionsRepository.IObject> objects)
        {
            return _isEnabled;
        }

        /// <summary>
        /// Visibility does not depend on the selection, so both overloads return true.
        /// </summary>
        public bool IsVisible(IEnumerable<PathInfo> paths)
        {
            return true;
        }

        public bool IsVisible(IEnumerable<Welletec.Pilot.ProjectionsRepository.IObject> objects)
        {
            return true;
        }

        public byte[] Invoke(IEnumerable<string> paths, string extraArgs)
        {
            // The paths and extraArgs are not used. Null is returned right after the wrapped
            // action is passed to BeginInvoke.
            _dispatcher.BeginInvoke(new Action(() => _action.Invoke()));
            return null;
        }

        public byte[] Invoke(IEnumerable<Welletec.Pilot.ProjectionsRepository.IObject> objects, string extraArgs)
        {
            _dispatcher.BeginInvoke(new Action(() => _action.Invoke()));
            return null;
        }
    }
}
