namespace Welletec.Pilot.BimUtils.SettingsData
{
    /// <summary>
    /// Перечисление для указания типа вычисления числа потоков, в которых производится параллельная обработка
    /// </summary>
    public enum ThreadCountType
    {
        /// <summary>
        /// Число потоков вычисляется автоматически
        /// </summary>
        Auto,

        /// <summary>
        /// Число потоков задано пользователем
        /// </summary>
        Custom
    }
}
