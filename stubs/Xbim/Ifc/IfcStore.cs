// Stand-in for Xbim.Ifc's IfcStore (Xbim.Essentials): opens an IFC file (STEP physical file)
// into an in-memory model: its header, its entities (see Xbim.Common.Step21.StepModelData) and
// the model factors (length and angle units of the project, precision of the geometric context).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xbim.Common;
using Xbim.Common.Step21;

namespace Xbim.Ifc
{
    public class IfcStore : IModel, IReadEntityCollection, IDisposable
    {
        private StepModelData _data;

        private IfcStore()
        {
        }

        /// <summary>
        /// This stub parses any file as a STEP physical file, unlike Xbim's IfcStore.Open, which
        /// also reads IFC XML and zipped IFC files.
        /// </summary>
        public static IfcStore Open(string path)
        {
            using var stream = File.OpenRead(path);
            return Open(stream);
        }

        public static IfcStore Open(Stream stream)
        {
            var reader = StepReader.Read(stream);
            var store = new IfcStore();
            store.Header = new StepFileHeader(reader.Header);
            store._data = new StepModelData(store, reader.Data);
            store.ModelFactors = new StepModelFactors(store._data);
            return store;
        }

        public IModelFactors ModelFactors { get; private set; }
        public IReadEntityCollection Instances => this;
        public IStepFileHeader Header { get; private set; }

        public IPersistEntity this[int label] => _data.Get(label);
        public long Count => _data.Entities.Count();
        public IEnumerable<T> OfType<T>() where T : IPersist => _data.Entities.OfType<T>();
        public IEnumerable<T> OfType<T>(bool activate) where T : IPersist => OfType<T>();
        public T FirstOrDefault<T>() where T : IPersist => OfType<T>().FirstOrDefault();
        public IEnumerator<IPersistEntity> GetEnumerator() => _data.Entities.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// Nothing is released in this stub, unlike Xbim's IfcStore, whose disposal closes the
        /// model it holds.
        /// </summary>
        public void Dispose()
        {
        }

        private sealed class StepFileHeader : IStepFileHeader, IStepFileSchema, IStepFileName, IStepFileDescription
        {
            public StepFileHeader(List<StepRecord> records)
            {
                List<object> Attrs(string name) => records.FirstOrDefault(r => r.Name == name)?.Attributes ?? new List<object>();
                IList<string> Strings(object o) => (o as List<object>)?.OfType<string>().ToList() ?? new List<string>();
                string Str(List<object> a, int i) => i < a.Count ? a[i] as string : null;
                var description = Attrs("FILE_DESCRIPTION");
                Description = Strings(description.ElementAtOrDefault(0));
                ImplementationLevel = Str(description, 1);
                var name = Attrs("FILE_NAME");
                Name = Str(name, 0);
                TimeStamp = Str(name, 1);
                AuthorName = Strings(name.ElementAtOrDefault(2));
                Organization = Strings(name.ElementAtOrDefault(3));
                PreprocessorVersion = Str(name, 4);
                OriginatingSystem = Str(name, 5);
                AuthorizationName = Str(name, 6);
                Schemas = Strings(Attrs("FILE_SCHEMA").ElementAtOrDefault(0));
            }

            public IStepFileSchema FileSchema => this;
            public IStepFileName FileName => this;
            public IStepFileDescription FileDescription => this;
            public string SchemaVersion => Schemas.FirstOrDefault() ?? string.Empty;
            public string ModelViewDefinition => Description
                .Select(d => Regex.Match(d, @"ViewDefinition\s*\[(?<v>[^\]]*)\]"))
                .Where(m => m.Success).Select(m => m.Groups["v"].Value).FirstOrDefault() ?? string.Empty;
            public string CreatingApplication => OriginatingSystem ?? string.Empty;
            public IList<string> Schemas { get; }
            public string Name { get; }
            public string TimeStamp { get; }
            public IList<string> AuthorName { get; }
            public IList<string> Organization { get; }
            public string PreprocessorVersion { get; }
            public string OriginatingSystem { get; }
            public string AuthorizationName { get; }
            public IList<string> Description { get; }
            public string ImplementationLevel { get; }
        }

        /// <summary>The project's length and plane angle units (SI with prefix, or conversion based) and the context precision.</summary>
        private sealed class StepModelFactors : IModelFactors
        {
            public StepModelFactors(StepModelData data)
            {
                LengthToMetresConversionFactor = 1;
                AngleToRadiansConversionFactor = 1;
                Precision = 1e-5;
                var context = data.Entities.Select(e => data.GetRecord(e.EntityLabel)).FirstOrDefault(r => r.Name == "IFCGEOMETRICREPRESENTATIONCONTEXT");
                if (context != null && context.Attributes.Count > 3 && context.Attributes[3] is double precision)
                    Precision = precision;
                var project = data.Entities.Select(e => data.GetRecord(e.EntityLabel)).FirstOrDefault(r => r.Name == "IFCPROJECT");
                if (project == null || project.Attributes.Count < 9 || !(project.Attributes[8] is StepRef assignmentRef))
                    return;
                var units = data.GetRecord(assignmentRef.Label)?.Attributes.FirstOrDefault() as List<object> ?? new List<object>();
                foreach (var unit in units.OfType<StepRef>().Select(u => data.GetRecord(u.Label)).Where(u => u != null))
                {
                    var type = (unit.Attributes.ElementAtOrDefault(1) as StepEnum)?.Value;
                    if (type == "LENGTHUNIT")
                        LengthToMetresConversionFactor = Factor(data, unit);
                    else if (type == "PLANEANGLEUNIT")
                        AngleToRadiansConversionFactor = Factor(data, unit);
                }
            }

            private static double Factor(StepModelData data, StepRecord unit)
            {
                if (unit.Name == "IFCSIUNIT")
                {
                    var prefix = (unit.Attributes.ElementAtOrDefault(2) as StepEnum)?.Value;
                    return prefix == null ? 1 : Math.Pow(10, PrefixPower(prefix));
                }
                if (unit.Name == "IFCCONVERSIONBASEDUNIT" && unit.Attributes.ElementAtOrDefault(3) is StepRef measureRef)
                {
                    var measure = data.GetRecord(measureRef.Label);
                    var value = measure?.Attributes.ElementAtOrDefault(0) is StepTyped typed ? Convert.ToDouble(typed.Value) : 1;
                    var baseUnit = measure?.Attributes.ElementAtOrDefault(1) is StepRef baseRef ? data.GetRecord(baseRef.Label) : null;
                    return value * (baseUnit != null ? Factor(data, baseUnit) : 1);
                }
                return 1;
            }

            private static int PrefixPower(string prefix) => prefix switch
            {
                "EXA" => 18, "PETA" => 15, "TERA" => 12, "GIGA" => 9, "MEGA" => 6, "KILO" => 3, "HECTO" => 2, "DECA" => 1,
                "DECI" => -1, "CENTI" => -2, "MILLI" => -3, "MICRO" => -6, "NANO" => -9, "PICO" => -12, "FEMTO" => -15, "ATTO" => -18,
                _ => 0
            };

            public double Precision { get; }
            public double AngleToRadiansConversionFactor { get; }
            public double LengthToMetresConversionFactor { get; }
        }
    }
}
