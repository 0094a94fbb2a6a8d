using System;

namespace Welletec.Pilot.BimServer.Worker.Pipes
{
    /// <summary>
    /// Controls the admin pipe server; disposing it stops the channel.
    /// </summary>
    public interface IPipeServerController : IDisposable
    {
        /// <summary>
        /// Запустить
        /// </summary>
        void Start();
        
        /// <summary>
        /// Обработка сообщением от канала
        /// </summary>
        /// <param name="sender">отправитель</param>
        /// <param name="message">сообщение</param>
        void OnConnectionStateMessage(object sender, string message);
    }
}
