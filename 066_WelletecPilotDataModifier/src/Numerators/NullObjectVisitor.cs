/*
 * An IObjectVisitor whose Visit does nothing, shared through the single Instance because its
 * constructor is private.
 */
using System;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.DataModifier.Numerators
{
    public class NullObjectVisitor : IObjectVisitor
    {
        public static readonly NullObjectVisitor Instance = new NullObjectVisitor();

        private NullObjectVisitor()
        {
        }

        public void Visit(Guid objId)
        {
        }
    }
}
