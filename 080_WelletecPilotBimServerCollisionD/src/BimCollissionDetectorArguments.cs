using Welletec.Pilot.BimUtils.CollisionDetector;

namespace Welletec.Pilot.BimServer.CollisionDetector
{
    /// <summary>
    /// Аргументы поиска коллизий: контекст задания (ход, предупреждения, отмена) и признак,
    /// удалять ли открытые хранилища солидов после поиска.
    /// </summary>
    public class BimCollissionDetectorArguments
    {
        public ICollisionDetectionContext Context { get; private set; }

        public bool Dispose { get; private set; }

        public BimCollissionDetectorArguments WithContext(ICollisionDetectionContext context)
        {
            Context = context;
            return this;
        }

        public BimCollissionDetectorArguments WithDispose(bool dispose)
        {
            Dispose = dispose;
            return this;
        }
    }
}
