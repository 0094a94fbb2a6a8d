/*
 * Checks that the metadata holds a non-deleted type for every required system type name. It
 * gathers all missing names into one exception message rather than stopping at the first missing
 * type.
 */
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.DataClasses;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Welletec.Pilot.BimServer.Process
{
    class MetadataChecker : IMetadataChecker
    {
        public void CheckMetadata(INMetadata metadata)
        {
            List<INType> types = metadata.Types.ToList();
            var missedTypes = new StringBuilder();
            missedTypes.AppendLine("The following types were not found:");
            var requiredSystemTypes = BimSystemTypeNames.All();
            var hasMissedTypes = false;
            foreach (var typeName in requiredSystemTypes)
            {
                // The name must match exactly, and a deleted type with that name still counts as
                // missing.
                var foundedType = types.FirstOrDefault(t => t.Name == typeName && !t.IsDeleted);
                if (foundedType == null)
                {
                    missedTypes.AppendLine($"{typeName}");
                    hasMissedTypes = true;
                }
            }

            // Trim removes the line break left by the final AppendLine.
            if (hasMissedTypes)
                throw new Exception(missedTypes.ToString().Trim());
        }
    }
}
