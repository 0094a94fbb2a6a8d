/*
 * Builds a new ChangeProcessor on each call for the given repository and extensions service,
 * sharing the one file storage passed in at construction; nothing is cached between calls.
 */
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.LocalStorage;

namespace Welletec.Pilot.Client.Services.ChangeProcessorService
{
    public class ChangeProcessorService : IChangeProcessorService
    {
        private readonly IFileStorage _fileStorage;

        public ChangeProcessorService(IFileStorage fileStorage)
        {
            _fileStorage = fileStorage;
        }

        public IChangeProcessor GetChangeProcessor(IProjectionsRepository repository, IExtensionsService extensionsService)
        {
            return new ChangeProcessor(repository, extensionsService, _fileStorage);
        }
    }
}
