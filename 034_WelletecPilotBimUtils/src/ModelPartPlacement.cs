using System;
using System.Linq;
using System.Xml.Serialization;

namespace Welletec.Pilot.BimUtils
{
    /// <summary>
    /// The placement of a whole model part, stored as XML in the model part's bim_transformation
    /// attribute: a 4x4 matrix, 16 values row by row.
    /// </summary>
    [Serializable]
    public class ModelPartPlacement
    {
        public static readonly XmlSerializer Serializer = new XmlSerializer(typeof(ModelPartPlacement));

        public ModelPartPlacement()
        {
            MeshPlacement = CreateIdentityMatrix();
        }

        public double[] MeshPlacement { get; set; }

        public static ModelPartPlacement EmptyModelPartPlacement()
        {
            return new ModelPartPlacement();
        }

        public static double[] CreateIdentityMatrix()
        {
            return new double[]
            {
                1, 0, 0, 0,
                0, 1, 0, 0,
                0, 0, 1, 0,
                0, 0, 0, 1
            };
        }

        public bool IsIdentity => MeshPlacement != null && MeshPlacement.SequenceEqual(CreateIdentityMatrix());
    }
}
