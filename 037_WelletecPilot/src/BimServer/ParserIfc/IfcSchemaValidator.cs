/*
 * Reads the schema names from an IFC STEP file header and returns an error message if the schema
 * is unsupported, or an empty string otherwise.
 */
using System.IO;
using System.Linq;
using Xbim.Common.Model;

namespace Welletec.Pilot.BimServer.ParserIfc
{
    internal static class IfcSchemaValidator
    {
        public static string GetSchemaVersion(string fileName)
        {
            using var stream = File.OpenRead(fileName);
            
            var schemaVersions = StepModel.GetStepFileSchemaVersion(stream);
            var bimIfcVersion = BimIfcVersion.Unsupported;
            // The version found so far carries over between items, and the check runs after each
            // one, so an unrecognised name returns the error only if no earlier name was
            // recognised; an empty header list returns an empty string.
            foreach (var item in schemaVersions)
            {
                if (string.Compare(item, "Ifc4", System.StringComparison.OrdinalIgnoreCase) == 0 
                    || item.StartsWith("Ifc4RC", System.StringComparison.OrdinalIgnoreCase))
                    bimIfcVersion = BimIfcVersion.Ifc4;
                if (string.Equals(item, "Ifc4x1", System.StringComparison.OrdinalIgnoreCase))
                    bimIfcVersion = BimIfcVersion.Ifc4x1;
                if (item.StartsWith("Ifc2x", System.StringComparison.OrdinalIgnoreCase))
                    bimIfcVersion = BimIfcVersion.Ifc2;
                if (item.StartsWith("Ifc4x3", System.StringComparison.OrdinalIgnoreCase))
                    bimIfcVersion = BimIfcVersion.Ifc4x3;
                if (item.StartsWith("Cobie2X4", System.StringComparison.OrdinalIgnoreCase))
                    bimIfcVersion = BimIfcVersion.ifcCOBie;
                if (bimIfcVersion == BimIfcVersion.Unsupported)
                    return "File cannot be parsed, unsupported IFC schema: " + string.Join(",", schemaVersions);
            }

            return string.Empty;
        }
    }
}
