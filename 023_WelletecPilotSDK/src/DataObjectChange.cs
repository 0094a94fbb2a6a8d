using System;

namespace Welletec.Pilot.SDK
{
    /// <summary>
    /// One object change: the object before and after it. Old is null for a new object.
    /// </summary>
    public class DataObjectChange : MarshalByRefObject
    {
        public DataObjectChange(IDataObject old, IDataObject @new)
        {
            Old = old;
            New = @new;
        }

        public IDataObject Old { get; }
        public IDataObject New { get; }
    }
}
