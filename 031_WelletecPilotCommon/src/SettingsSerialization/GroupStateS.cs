using System;

namespace Welletec.Pilot.Common
{
    /// <summary>
    /// A list's grouping: the property grouped by, and whether it holds dates (grouped by day).
    /// </summary>
    [Serializable]
    public class GroupStateS
    {
        public GroupStateS()
        {
        }

        public GroupStateS(string propertyName, bool isDateTimeField)
        {
            PropertyName = propertyName;
            IsDateTimeField = isDateTimeField;
        }

        public string PropertyName { get; set; }

        public bool IsDateTimeField { get; set; }
    }
}
