/*
 * Copies a position's order and position id; a null source leaves both at 0.
 */
using System;

namespace Welletec.Pilot.SDK.DataObjectWrappers
{
    [Serializable]
    public class PlgPosition : IPosition
    {
        public PlgPosition(IPosition position)
        {
            if (position == null)
                return;

            Order = position.Order;
            Position = position.Position;
        }

        public int Order { get; }
        public int Position { get; }
    }
}
