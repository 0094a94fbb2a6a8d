/*
 * Marker attribute that can be placed only on methods and carries no data.
 */
using System;

namespace Welletec.Pilot.Transport
{
    [AttributeUsage(AttributeTargets.Method)]
    public class AllowUnauthorizedCallAttribute : Attribute
    {
    }
}
