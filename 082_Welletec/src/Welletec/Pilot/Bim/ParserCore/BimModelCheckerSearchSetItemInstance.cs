using Welletec.Pilot.BimUtils.BimModelChecker;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Bim.ParserCore
{
    /// <summary>
    /// A search set that a model check rule links to, with the cardinality named in the link.
    /// </summary>
    public class BimModelCheckerSearchSetItemInstance
    {
        public BimModelCheckerSearchSetItemInstance(INObject source, BimCardinality cardinality)
        {
            Source = source;
            Cardinality = cardinality;
        }

        public INObject Source { get; }

        public BimCardinality Cardinality { get; }
    }
}
