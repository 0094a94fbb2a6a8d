/*
 * Marker attribute for classes that carries no data; only its presence matters, as detected by
 * GetCustomAttributes.
 */
using System;

namespace Welletec.Pilot.Common.Extensions
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ImportPartDefinitionTypeAttribute : Attribute
    {
        public ImportPartDefinitionTypeAttribute()
        {
            
        }
    }
}
