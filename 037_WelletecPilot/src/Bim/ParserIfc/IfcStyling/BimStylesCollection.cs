using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.Bim.ParserIfc.IfcStyling
{
    /// <summary>
    /// The entity labels of the materials a product is made of (an IfcMaterial, or the members of
    /// a material layer, profile or constituent set), in the order the model lists them. The
    /// parsing context maps a product to its collection; the differ compares two products'
    /// collections label by label.
    /// </summary>
    public class BimStylesCollection : List<int>
    {
        public BimStylesCollection()
        {
        }

        public BimStylesCollection(IEnumerable<int> materialLabels) : base(materialLabels)
        {
        }

        /// <summary>
        /// The material whose surface style colours the product: the first one listed. Call only
        /// on a non-empty collection.
        /// </summary>
        public int GetStyle()
        {
            return this.First();
        }
    }

    /// <summary>Materials of an IfcMaterialLayerSet (or of a layer set usage), one label a layer.</summary>
    public class BimLayeredStyles : BimStylesCollection
    {
        public BimLayeredStyles()
        {
        }

        public BimLayeredStyles(IEnumerable<int> materialLabels) : base(materialLabels)
        {
        }
    }

    /// <summary>Materials of an IfcMaterialProfileSet (or of a profile set usage), one label a profile.</summary>
    public class BimProfileStyles : BimStylesCollection
    {
        public BimProfileStyles()
        {
        }

        public BimProfileStyles(IEnumerable<int> materialLabels) : base(materialLabels)
        {
        }
    }

    /// <summary>Materials of an IfcMaterialConstituentSet, one label a constituent.</summary>
    public class BimConstituentStyles : BimStylesCollection
    {
        public BimConstituentStyles()
        {
        }

        public BimConstituentStyles(IEnumerable<int> materialLabels) : base(materialLabels)
        {
        }
    }
}
