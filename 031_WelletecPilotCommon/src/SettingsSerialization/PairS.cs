using System;

namespace Welletec.Pilot.Common
{
    /// <summary>
    /// A key and its value with settable properties, so XmlSerializer can write a list of them
    /// where a dictionary can't be written.
    /// </summary>
    [Serializable]
    public class PairS<TK, TV>
    {
        public PairS()
        {
        }

        public PairS(TK key, TV value)
        {
            Key = key;
            Value = value;
        }

        public TK Key { get; set; }

        public TV Value { get; set; }
    }
}
