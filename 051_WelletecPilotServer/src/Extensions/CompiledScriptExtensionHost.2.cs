using Welletec.Pilot.DataClasses;
using System.ComponentModel.Composition.Hosting;
using System.Reflection;

namespace Welletec.Pilot.Server.Extensions
{
    /// <summary>
    /// Класс, содержащий сборки, полученные во время компиляции скриптов плагинов C#
    /// </summary>
    public class CompiledScriptExtensionHost : ServerExtensionHostBase
    {
        /// <summary>
        /// Создаёт экземпляр класса
        /// </summary>
        /// <param name="name">Имя плагина</param>
        /// <param name="csharpCode">Код C#</param>
        /// <param name="assembly">Сборка с плагином</param>
        public CompiledScriptExtensionHost(string name, string csharpCode, Assembly assembly) : base(new AssemblyCatalog(assembly))
        {
            Name = name;
            CSharpCode = csharpCode;
        }

        /// <summary>
        /// Имя плагин
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Код плагина в формате C#
        /// </summary>
        public string CSharpCode { get; }

        /// <inheritdoc />
        public override ServerExtensionInfo GetExtensionInfo()
        {
            // Extension info carries only the plugin name; the source code is not included.
            return new ServerExtensionInfo(Name);
        }
    }
}
