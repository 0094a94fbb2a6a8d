/*
 * Holds two storage items as one candidate pair; both are set once in the constructor and exposed
 * read-only, with no checks on null or order.
 */
namespace Welletec.Pilot.BimServer.CollisionDetector
{
    /// <summary>Пара элементов, габариты которых пересекаются: кандидат на коллизию.</summary>
    internal class Candidate
    {
        public Candidate(IfcDimensionsSolidStorageItem first, IfcDimensionsSolidStorageItem second)
        {
            First = first;
            Second = second;
        }

        public IfcDimensionsSolidStorageItem First { get; }

        public IfcDimensionsSolidStorageItem Second { get; }
    }
}
