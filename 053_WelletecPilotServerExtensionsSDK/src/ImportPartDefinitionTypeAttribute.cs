/*
 * Marks importer classes that ExtensionHost instantiates and adds to each of its composition
 * batches.
 */
using System;

namespace Welletec.Pilot.ServerExtensions.SDK
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ImportPartDefinitionTypeAttribute : Attribute
    {
    }
}
