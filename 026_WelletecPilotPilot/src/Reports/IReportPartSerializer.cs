namespace Welletec.Pilot.Pilot.Reports
{
    using DevExpress.XtraReports.UI;

    /// <summary>
    /// Сериализатор значения параметра для отчёта.
    /// </summary>
    internal interface IReportPartSerializer
    {
        /// <summary>
        /// Возвращает признак необходимости сериализации объекта.
        /// </summary>
        /// <param name="data">Объект для сериализации.</param>
        /// <returns>Признак необходимости сериализации объекта.</returns>
        bool CanSerialize(object data);

        /// <summary>
        /// Сериализация объекта.
        /// </summary>
        /// <param name="data">Объект для сериализации.</param>
        /// <param name="report">Обработываемый отчёт.</param>
        /// <returns>Строка с объектом, сериализованным в Xml.</returns>
        string SerializeData(object data, XtraReport report);

        /// <summary>
        /// Возвращает признак необходимости десериализации объекта.
        /// </summary>
        /// <param name="value">Строка, содержащая сериализованный объект.</param>
        /// <param name="typeName">Имя типа объекта.</param>
        /// <returns>Признак необходимости десериализации объекта.</returns>
        bool CanDeserialize(string value, string typeName);

        /// <summary>
        /// Десериализует объект.
        /// </summary>
        /// <param name="value">Строка, содержащая сериализованный объект.</param>
        /// <param name="typeName">Имя типа объекта.</param>
        /// <param name="report">Обработываемый отчёт.</param>
        /// <returns>Объект, десериализованный строкового представления.</returns>
        object DeserializeData(string value, string typeName, XtraReport report);
    }
}
