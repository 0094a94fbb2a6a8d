using Proxy.Net.CrossPlatform;
using System;
using System.Runtime.InteropServices;

namespace Welletec.AppPlugin
{
    /// <summary>
    /// Интерфейс к DLL реализует заказчик плагина ПДМ.
    /// </summary>
    [Guid("087c9bc0-fefd-471e-acef-3ef0e0ba9267")]
    public interface IPlugin :IHYCrossPlatformInterface
    {
        /// <summary>
        /// Получить версию плагина. Возможность работы с плагином.
        /// </summary>
        int GetVersion();
        /// <summary>
        ///  Получить последнюю ошибку полученную плагином. 
        ///  <returns>Возвращает строку или пустую строку, если при последнем вызове не было ошибки.</returns>
        /// </summary>
        String GetLastError();
        /// <summary>
        /// Метод выполняется в момент инициализации плагина.
        /// </summary>
        /// <param name="appProvider">Объект через который плагин имеет возможность вызывать функции системы PDM.</param>
        void Init(IPluginAppProvider appProvider);
    }
}
