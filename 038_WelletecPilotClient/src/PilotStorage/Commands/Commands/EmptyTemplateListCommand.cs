/*
 * Supplies a placeholder storage command that shows as a visible but disabled entry with the
 * localized no-template caption and no icon. The IsEnabled and IsVisible overloads for paths and
 * objects give the same fixed answers whatever they receive. Both Invoke overloads throw
 * NotSupportedException, so the entry cannot run.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.ClientCore.PilotStorage;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.PilotStorage.Commands.Commands
{
    public class EmptyTemplateListCommand : IPilotStorageCommand
    {
        /// <summary>
        /// Each instance draws a new Guid when it is constructed, and that id stays fixed for the
        /// instance's lifetime.
        /// </summary>
        private readonly Guid _commandId = System.Guid.NewGuid();

        public Guid CommandId
        {
            get
            {
                return _commandId; 
            }
        }

        /// <summary>
        /// The setter is private and nothing here assigns it, so the name stays null.
        /// </summary>
        public string CommandName { get; private set; }

        public byte[] GetIcon16X16(IEnumerable<PathInfo> paths)
        {
            return null;
        }

        public string GetCaption(IEnumerable<PathInfo> paths)
        {
            return LocalizationResources.NoTaskTemplate;
        }

        public bool IsEnabled(IEnumerable<PathInfo> paths)
        {
            return false;
        }

        public bool IsVisible(IEnumerable<PathInfo> paths)
        {
            return true;
        }

        public bool IsEnabled(IEnumerable<IObject> objects)
        {
            return false;
        }

        public bool IsVisible(IEnumerable<IObject> objects)
        {
            return true;
        }

        public byte[] Invoke(IEnumerable<IObject> objects, string extraArgs)
        {
            // The object and path overloads both throw and return nothing.
            throw new NotSupportedException();
        }

        public byte[] Invoke(IEnumerable<string> paths, string extraArgs)
        {
            throw new NotSupportedException();
        }
    }
}
