/*
 * Adapts an IPilotStorageCommand to the SimpleCommand shape by reading the current selection from
 * delegates on every call. Each member first asks for path infos and works on them when at least
 * one exists; only an empty path list makes it fall back to the object selection. Availability
 * needs both the storage command's own check and the supplied predicate. Visibility depends on the
 * storage command alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VirtualFileSystem;
using Welletec.Pilot.VirtualFileSystem.Commands;
using Welletec.Pilot.VisualElements.Tools.Commands;

namespace Welletec.Pilot.Client.DocumentExplorer.DocumentFilesView
{
    public class DelegateStorageCommand : SimpleCommand
    {
        private readonly IPilotStorageCommand _command;
        private readonly Func<IEnumerable<PathInfo>> _getPathInfos;
        private readonly Func<IEnumerable<IObject>> _getObjects;
        private readonly Func<bool> _canExecute;

        public DelegateStorageCommand(IPilotStorageCommand command,
            Func<IEnumerable<PathInfo>> getPathInfos,
            Func<IEnumerable<IObject>> getObjects,
            Func<bool> canExecute)
        {
            _command = command;
            _getPathInfos = getPathInfos;
            _getObjects = getObjects;
            _canExecute = canExecute;
        }

        /// <summary>
        /// Runs with an empty argument string; Execute(string) is the overload that passes extra
        /// arguments.
        /// </summary>
        public override void Execute()
        {
            var paths = _getPathInfos().Select(s => s.Path).ToList();
            if (paths.Any())
                _command.Invoke(paths, string.Empty);
            else
                _command.Invoke(_getObjects(), string.Empty);
        }

        public void Execute(string extraArgs)
        {

            var paths = _getPathInfos().Select(s => s.Path).ToList();
            if (paths.Any())
                _command.Invoke(paths, extraArgs);
            else
                _command.Invoke(_getObjects(), extraArgs);
        }

        /// <summary>
        /// The predicate runs only when the storage command reports enabled, because &amp;&amp;
        /// short-circuits. The path delegate is called a second time here to pass the PathInfo
        /// values themselves rather than their paths.
        /// </summary>
        public override bool CanExecute()
        {
            var paths = _getPathInfos().Select(s => s.Path).ToList();
            if (paths.Any())
                return _command.IsEnabled(_getPathInfos()) && _canExecute();
            return _command.IsEnabled(_getObjects()) && _canExecute();
        }

        public bool IsVisible()
        {
            var paths = _getPathInfos().Select(s => s.Path).ToList();
            if (paths.Any())
                return _command.IsVisible(_getPathInfos());
            return _command.IsVisible(_getObjects());
        }
    }
}
