/*
 * Creates a view model of a given type, passing Unity resolver overrides.
 */
using Unity.Resolution;

namespace Welletec.Pilot.Client
{
    public interface IViewModelFactory
    {
        TViewModel Create<TViewModel>(params ResolverOverride[] overrides);
    }
}
