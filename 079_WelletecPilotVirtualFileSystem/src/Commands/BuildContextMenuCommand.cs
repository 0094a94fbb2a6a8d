/*
 * Builds a context menu for a set of virtual-drive paths and returns it as a serialized byte
 * array. Invoke turns each path string into a PathInfo through the storage, lets a
 * ContextMenuFiller add items to a fresh PilotStorageMenuBuilder, converts the builder to menu
 * data and writes it with protobuf-net into a memory stream. The visibility and enabled checks
 * always answer true, and the IObject-based Invoke throws NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VirtualFileSystem.ContextMenu;
using ProtoBuf;

namespace Welletec.Pilot.VirtualFileSystem.Commands
{
    internal class BuildContextMenuCommand : IPilotStorageCommand
    {
        private readonly IPilotStorage _storage;
        private readonly ContextMenuFiller _filler;

        public BuildContextMenuCommand(IPilotStorage storage, ICommandsController commandsController, IExtensionContextMenuFiller extensionContextMenuFiller, ITaskTemplatesProvider taskTemplatesProvider, IContextWrapper context)
        {
            _storage = storage;
            // One filler is created per command instance and shares the same storage that Invoke
            // uses to resolve paths.
            _filler = new ContextMenuFiller(commandsController, extensionContextMenuFiller, storage, taskTemplatesProvider, context);
        }

        public Guid CommandId => CommandIds.BuildContextMenu;

        public string CommandName => string.Empty;

        public byte[] GetIcon16X16(IEnumerable<PathInfo> paths)
        {
            return null;
        }

        public string GetCaption(IEnumerable<PathInfo> paths)
        {
            return null;
        }

        public bool IsEnabled(IEnumerable<PathInfo> paths)
        {
            return true;
        }

        public bool IsEnabled(IEnumerable<IObject> objects)
        {
            return true;
        }

        public bool IsVisible(IEnumerable<PathInfo> paths)
        {
            return true;
        }

        public bool IsVisible(IEnumerable<IObject> objects)
        {
            return true;
        }

        public byte[] Invoke(IEnumerable<string> paths, string extraArgs)
        {
            using (var stream = new MemoryStream())
            {
                var pilotMenuBuilder = new PilotStorageMenuBuilder();
                // Paths for which GetPathInfo returns null are dropped, so the menu is built from
                // the paths that resolved; ToList makes each lookup run once before filling.
                var pathInfos = paths.Select(x => _storage.GetPathInfo(x)).Where(x => x != null).ToList();
                _filler.Fill(pathInfos, pilotMenuBuilder);
                var menuData = pilotMenuBuilder.ToMenuData();
                // ToArray copies the written bytes out, so the returned array stays valid after
                // the stream is disposed.
                Serializer.Serialize(stream, menuData);
                return stream.ToArray();
            }
        }

        public byte[] Invoke(IEnumerable<IObject> objects, string extraArgs)
        {
            throw new NotSupportedException();
        }
    }
}
