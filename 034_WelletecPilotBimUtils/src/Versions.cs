namespace Welletec.Pilot.BimUtils
{
    /// <summary>
    /// MODEL_METADATA_VERSION is a const, so its value is compiled into each reader; rebuild
    /// dependants after bumping it.
    /// </summary>
    public static class Versions
    {
        /// <summary>
        /// Версия метаданных модели. Увеличивается при изменении состава метаданных.
        /// </summary>
        public const int MODEL_METADATA_VERSION = 18;
    }
}
