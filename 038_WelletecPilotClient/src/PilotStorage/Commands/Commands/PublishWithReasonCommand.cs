/*
 * Publishes the selected files with a reason by passing the paths and extraArgs to the storage's
 * PublishWithReason. Captions, state checks and the object overloads come from PublishCommand.
 */
using System.Collections.Generic;
using Welletec.Pilot.ClientCore.PilotStorage;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.PilotStorage.Commands.Commands
{
    class PublishWithReasonCommand : PublishCommand, IPilotStorageCommand
    {
        private readonly IPilotStorage _storage;

        public PublishWithReasonCommand(IPilotStorage storage) : base(storage)
        {
            _storage = storage;
        }

        public override byte[] Invoke(IEnumerable<string> paths, string extraArgs)
        {
            _storage.PublishWithReason(paths, extraArgs);
            return null;
        }
    }
}
