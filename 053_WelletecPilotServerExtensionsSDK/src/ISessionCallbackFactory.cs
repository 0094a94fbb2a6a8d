namespace Welletec.Pilot.ServerExtensions.SDK
{
    /// <summary>
    /// Интерфейс для создания инстанса коллбека из RemoteSession (см. RemoteSessionExtensionAttribute)
    /// </summary>
    public interface ISessionCallbackFactory
    {
        /// <summary>
        /// Создать инстанс конкретного типа коллбека
        /// </summary>
        /// <typeparam name="TCallback">Тип коллбека, который объявлен в RemoteSessionExtensionAttribute.callbackType</typeparam>
        TCallback Create<TCallback>() where TCallback : class;
    }
}
