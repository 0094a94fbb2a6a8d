/*
 * Creates view models by resolving them from the Unity container. Callers can pass resolver
 * overrides to supply constructor arguments that the container would not provide.
 */
using JetBrains.Annotations;
using Unity;
using Unity.Resolution;

namespace Welletec.Pilot.Client
{
    public class ViewModelFactory : IViewModelFactory
    {
        private readonly IUnityContainer _container;

        [UsedImplicitly]
        public ViewModelFactory(IUnityContainer container)
        {
            _container = container;
        }

        public TViewModel Create<TViewModel>(params ResolverOverride[] overrides)
        {
            return _container.Resolve<TViewModel>(overrides);
        }
    }
}
