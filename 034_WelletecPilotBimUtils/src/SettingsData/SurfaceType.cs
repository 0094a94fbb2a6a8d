namespace Welletec.Pilot.BimUtils.SettingsData
{
    /// <summary>
    /// Перечисление для указания используемого типа поверхностей
    /// </summary>
    public enum SurfaceType
    {
        /// <summary>
        /// Обрабатываются поверхности любого типа
        /// </summary>
        All,

        /// <summary>
        /// Обрабатываются только поверхности, созданные в результате работы алгоритма обхода графа
        /// </summary>
        Analytical
    }
}
