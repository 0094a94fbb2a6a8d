/*
 * A token that no other token may follow: ValidNextTypes returns a new empty list on each read,
 * and the error message is the fixed text UnexpectedToken.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.Theme.Controls.SearchBox.Grammar
{
    public class UnexpectedToken : ArgumentTokenBase
    {
        protected override List<Type> ValidNextTypes
        {
            get { return new List<Type>(); }
        }

        public override string InvalidValueMessage
        {
            get { return "UnexpectedToken"; }
        }
    }
}
