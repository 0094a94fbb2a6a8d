namespace Welletec.Pilot.ClientCore
{
    public enum DataState
    {
        /// <summary>
        /// Unknown is the first member, so it is the enum's default value.
        /// </summary>
        Unknown,        // Загружается, находится в процессе получения данных
        NoData,         // Нет данных, связанных с проекцией
        Loaded,         // Данные загружены, можно работать с проекцией
        NonExistent,    // Конструкция отсутствует в реальности, нужно просто очистить кэш
    }
}
