using System;
using System.Collections.Generic;

namespace Welletec.Pilot.Server.URLs
{

    /// <summary>
    /// Сервис для обработки custom URL.
    /// </summary>
    public interface IUrlHandlerRegistryService : IDisposable
    {
        /// <summary>
        /// Получить обработчиков.
        /// </summary>
        ICollection<IUrlHandler> GetHandlers();

        /// <summary>
        /// Регистрация кастомного обработчика URL.
        /// </summary>
        /// <param name="handlerName">Имя обработчика.</param>
        /// <param name="callbackUrl">URL</param>
        void RegisterHandler(string handlerName, Uri callbackUrl);

        /// <summary>
        /// Отмена регистрации кастомного обработчика URL.
        /// </summary>
        /// <param name="handlerName">Имя обработчика.</param>
        void UnregisterHandler(string handlerName);


        /// <summary>
        /// Зарегистрирован ли обработчик URL.
        /// </summary>
        /// <param name="handlerName">Имя обработчика.</param>
        /// <returns>True если обработчик зарегистрирован.</returns>
        bool IsHandlerRegistered(string handlerName);
    }
    /// <summary>
    /// Обработчик.
    /// </summary>

    public interface IUrlHandler
    {
        /// <summary>
        /// Наименование обработчика.
        /// </summary>
        string Name { get; }
        /// <summary>
        /// URL.
        /// </summary>
        Uri Uri { get; }
    }
}
