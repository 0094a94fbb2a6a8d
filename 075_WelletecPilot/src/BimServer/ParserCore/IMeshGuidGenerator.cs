/*
 * Declares a single-method contract returning a Guid; the interface itself promises no uniqueness.
 */
namespace Welletec.Pilot.BimServer.ParserCore
{
    using System;

    public interface IMeshGuidGenerator
    {
        Guid GetGuid();
    }
}
