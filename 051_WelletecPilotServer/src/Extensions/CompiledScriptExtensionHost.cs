/*
 * Wraps an assembly built from C# source as a server extension host: the base class receives a MEF
 * AssemblyCatalog over that assembly, and the name and source text are kept for callers to read.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ServerExtensions.SDK;
using System;
using System.ComponentModel.Composition.Hosting;
using System.Reflection;

namespace Welletec.Pilot.Server.Extensions
{
    public class CompiledScriptExtensionHost : ServerExtensionHostBase
    {
        #region Fields
        readonly string _csharpCode;
        #endregion

        #region Constructors
        public CompiledScriptExtensionHost(string name, string csharpCode, Assembly assembly) : base(new AssemblyCatalog(assembly))
        {
            Name = name;
            _csharpCode = csharpCode;
        }
        #endregion

        #region Properties
        public string Name { get; }

        public string CSharpCode => _csharpCode;
        #endregion

        #region Public methods
        public override ServerExtensionInfo GetExtensionInfo()
        {
            // Only the name is reported; the other info fields are null and the date is
            // DateTime.MinValue.
            return new ServerExtensionInfo(Name, null, DateTime.MinValue, null);
        }
        #endregion
    }
}
