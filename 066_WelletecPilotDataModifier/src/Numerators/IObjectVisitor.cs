/*
 * Visitor contract that receives one object id per call.
 */
using System;

namespace Welletec.Pilot.DataModifier.Numerators
{
    public interface IObjectVisitor
    {
        void Visit(Guid objId);
    }
}
