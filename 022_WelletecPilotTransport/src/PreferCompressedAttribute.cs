/*
 * Marker attribute for methods, read by CachedMethodInfo into PreferCompressed.
 */
using System;

namespace Welletec.Pilot.Transport
{
    [AttributeUsage(AttributeTargets.Method)]
    public class PreferCompressedAttribute : Attribute
    {
    }
}
