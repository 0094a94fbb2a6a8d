namespace Welletec.Pilot.BimUtils.SettingsData
{
    /// <summary>
    /// Перечисление для указания типа используемой погрешности 
    /// </summary>
    public enum ToleranceType
    {
        /// <summary>
        /// Тип погрешности в расчетах - относительный
        /// </summary>
        Relative,

        /// <summary>
        /// Тип погрешности в расчетах - абсолютный
        /// </summary>
        Absolute
    }
}
