namespace Welletec.Pilot.PluginLoader.ClientHost
{
    /// <summary>
    /// Сервис, управляющий обменом сообщениями между плагином и клиентом
    /// </summary>
    public interface IPluginEventAggregator
    {
        /// <summary>
        /// Рассылает сообщение подписчикам на данний тип сообщений
        /// </summary>
        void Publish(object message);

        /// <summary>
        /// Добавить подписчика
        /// </summary>
        void Subscribe(object subscriber);

        /// <summary>
        /// Удалить подписчик
        /// </summary>
        void Unsubscribe(object subscriber);
    }
}
