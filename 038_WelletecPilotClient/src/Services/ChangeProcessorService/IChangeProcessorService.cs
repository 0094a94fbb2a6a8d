/*
 * Factory contract that builds an IChangeProcessor for a given projections repository and
 * extensions service, so each processor is tied to those two inputs.
 */
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.Client.Services.ChangeProcessorService
{
    public interface IChangeProcessorService
    {
        IChangeProcessor GetChangeProcessor(IProjectionsRepository repository, IExtensionsService extensionsService);
    }
}
