/*
 * Declares a factory contract that yields IBimSolidStorage instances, either created without or
 * with a model-part Guid, or obtained by that Guid.
 */
using Welletec.Pilot.BimUtils;
using System;

namespace Welletec.Pilot.BimServer.ParserCore.Data
{
    public interface IBimSolidStorageFactory
    {
        IBimSolidStorage NewBimSolidStorage();
        IBimSolidStorage NewBimSolidStorage(Guid modelPartId);
        IBimSolidStorage GetBimSolidStorage(Guid modelPartId);
    }
}
