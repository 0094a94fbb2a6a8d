namespace Welletec.Pilot.Server.Config.UpdateScripts
{
    // Пустой скрипт нужен для того чтобы оставить возможность вставки нового обновления в середину
    // без смещения индексов
    class EmptyUpdateScript : ConfigurationUpdateScript
    {
        private readonly int _version;

        /// <summary>
        /// The version passed in must match this script's position in ConfigurationUpdater's list.
        /// </summary>
        public EmptyUpdateScript(int version)
        {
            _version = version;
        }

        public override int Version => _version;

        /// <summary>
        /// Intentionally empty: it only moves the stored version forward.
        /// </summary>
        public override void Update(UpdateParameters updateParams)
        {

        }
    }
}
