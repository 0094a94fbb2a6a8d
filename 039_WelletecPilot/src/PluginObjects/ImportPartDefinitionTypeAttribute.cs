/*
 * A marker attribute with no data that applies only to classes; every importer class shown here
 * carries it.
 */
using System;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginObjects
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ImportPartDefinitionTypeAttribute : Attribute { }
}
