/*
 * Builds the metadata references a script is compiled against. These are the bundled .NET 8
 * reference assemblies, Json.NET, protobuf-net, the server extensions SDK assembly and each
 * assembly it references, and System.ComponentModel.Composition. The list is rebuilt on every read
 * of All.
 */
using Microsoft.CodeAnalysis;
using Newtonsoft.Json;
using ProtoBuf;
using System.Collections.Generic;
using System.Reflection;
using Welletec.Pilot.ServerExtensions.SDK;
using System.Linq;

namespace Welletec.Pilot.Server.Core.ScriptCompiler
{
    public static class ScriptReferences
    {
        public static IEnumerable<MetadataReference> All
        {
            get
            {
                var result = new List<MetadataReference>();
                result.AddRange(Basic.Reference.Assemblies.Net80.References.All);
                result.Add(MetadataReference.CreateFromFile(typeof(JsonConvert).Assembly.Location));
                result.Add(MetadataReference.CreateFromFile(typeof(ProtoContractAttribute).Assembly.Location));
                result.Add(MetadataReference.CreateFromFile(typeof(IServerActivity).Assembly.Location));
                // Each referenced name is passed to Assembly.Load so its Location can be read; if
                // an assembly cannot be loaded, the call throws here.
                result.AddRange(typeof(IServerActivity).Assembly.GetReferencedAssemblies().Select(Assembly.Load)
                    .Select(x => MetadataReference.CreateFromFile(x.Location)));

                result.Add(
                    MetadataReference.CreateFromFile(
                        typeof(System.ComponentModel.Composition.ExportAttribute).Assembly
                            .Location)); // System.ComponentModel.Composition
                return result;
            }
        }
    }
}
