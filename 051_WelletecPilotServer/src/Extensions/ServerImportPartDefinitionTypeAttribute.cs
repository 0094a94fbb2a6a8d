/*
 * Empty attribute that can be applied only to classes and carries no data.
 */
using System;

namespace Welletec.Pilot.Server.Extensions
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ServerImportPartDefinitionTypeAttribute : Attribute
    {

    }
}
