namespace Welletec.Pilot.ClientCore
{
    /// <summary>
    /// Интерфейс, описывающий определение типа клиента.
    /// </summary>
    public interface IClientTypeService
    {
        /// <summary>
        /// Корпоративный клиент.
        /// </summary>
        bool IsEnterprise { get; }

        /// <summary>
        /// Хранилище трёхмерных данных
        /// </summary>
        bool IsThreeDStorage { get; }
    }
}
