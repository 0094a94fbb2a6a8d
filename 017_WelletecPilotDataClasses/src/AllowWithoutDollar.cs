/*
 * Marker attribute for fields only; it carries no data.
 */
using System;

namespace Welletec.Pilot.DataClasses
{
    [AttributeUsage(AttributeTargets.Field)]
    public class AllowWithoutDollar : Attribute
    {
        public AllowWithoutDollar()
        {
        }
    }
}
