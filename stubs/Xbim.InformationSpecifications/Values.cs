// Stand-in for Xbim.InformationSpecifications: value constraints of IDS facets (an exact value, a
// pattern, a range, or a structure), as IDS files write them (simpleValue or xs:restriction).
using System.Collections.Generic;
using System.Linq;

namespace Xbim.InformationSpecifications
{
    public enum NetTypeName
    {
        Undefined,
        String,
        Boolean,
        Integer,
        Floating,
        Double,
        Decimal,
        Date,
        DateTime,
        Time,
        Duration,
        Uri
    }

    public interface IValueConstraintComponent
    {
    }

    public class ExactConstraint : IValueConstraintComponent
    {
        public ExactConstraint(string value)
        {
            Value = value;
        }

        public string Value { get; set; }
    }

    public class PatternConstraint : IValueConstraintComponent
    {
        public string Pattern { get; set; }
    }

    public class RangeConstraint : IValueConstraintComponent
    {
        public string MinValue { get; set; }
        public bool MinInclusive { get; set; }
        public string MaxValue { get; set; }
        public bool MaxInclusive { get; set; }
    }

    public class StructureConstraint : IValueConstraintComponent
    {
        public int? TotalDigits { get; set; }
        public int? FractionDigits { get; set; }
        public int? Length { get; set; }
        public int? MinLength { get; set; }
        public int? MaxLength { get; set; }
    }

    public class ValueConstraint
    {
        public NetTypeName BaseType { get; set; }

        public List<IValueConstraintComponent> AcceptedValues { get; set; }

        public bool IsEmpty()
        {
            return BaseType == NetTypeName.Undefined && (AcceptedValues == null || !AcceptedValues.Any());
        }

        public bool IsSingleExact(out object value)
        {
            value = null;
            if (AcceptedValues == null || AcceptedValues.Count != 1 || !(AcceptedValues[0] is ExactConstraint exact))
                return false;
            value = exact.Value;
            return true;
        }
    }
}
