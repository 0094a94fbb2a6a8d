/*
 * Answers the build-context-menu request by turning a list of storage path strings into a
 * serialized menu description. The constructor creates one ContextMenuFiller from the injected
 * services and keeps it for every call. Invoke resolves the paths through the storage and lets the
 * filler add entries to a fresh PilotStorageMenuBuilder. It then returns the protobuf-net bytes of
 * the resulting menu data. The other members return fixed values: an empty name, no icon or
 * caption, and always enabled and visible.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Welletec.Pilot.Client.Extensions;
using Welletec.Pilot.Client.TasksNext;
using Welletec.Pilot.ClientCore.PilotStorage;
using Welletec.Pilot.Common;
using Welletec.Pilot.Client.PilotStorage.Tools;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using ProtoBuf;

namespace Welletec.Pilot.Client.PilotStorage.Commands
{
    class BuildContextMenuCommand : IPilotStorageCommand
    {
        private readonly IPilotStorage _storage;
        private readonly ContextMenuFiller _filler;

        public BuildContextMenuCommand(IPilotStorage storage, ICommandsController commandsController, IExtensionsObserver extensionsObserver,
            ITaskTemplatesProvider taskTemplatesProvider, IContextThreadDispatcher dispatcher, IContextWrapper context)
        {
            _storage = storage;
            // The filler gets the same storage instance as this command, so its menu entries and
            // the path lookups in Invoke work against one storage.
            _filler = new ContextMenuFiller(commandsController, extensionsObserver, storage, taskTemplatesProvider, dispatcher, context);
        }

        public Guid CommandId
        {
            get { return CommandIds.BuildContextMenu; }
        }

        public string CommandName
        {
            get { return string.Empty; }
        }

        public Byte[] GetIcon16X16(IEnumerable<PathInfo> paths)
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

        public Byte[] Invoke(IEnumerable<string> paths, string extraArgs)
        {
            using (var stream = new MemoryStream())
            {
                var builder = new PilotStorageMenuBuilder();
                // Paths that GetPathInfo resolves to null are dropped rather than passed on, so
                // the filler can receive fewer entries than paths, or an empty list.
                var pathInfos = paths.Select(x => _storage.GetPathInfo(x)).Where(x => x != null).ToList();
                _filler.Fill(pathInfos, builder);
                var data = builder.ToMenuData();
                // protobuf-net writes the menu data into the memory stream, and ToArray copies the
                // written bytes out before the using block disposes the stream.
                Serializer.Serialize(stream, data);
                return stream.ToArray();
            }
        }

        public Byte[] Invoke(IEnumerable<IObject> objects, string extraArgs)
        {
            // Menus are built only from path strings; the object overload is not supported.
            throw new NotSupportedException();
        }
    }
}
