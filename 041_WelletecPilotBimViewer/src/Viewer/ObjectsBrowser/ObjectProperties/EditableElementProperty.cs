using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.BimUtils
{
    /// <summary>
    /// A property the user may edit in the properties panel: the attribute it writes back to and
    /// the value a reset returns to.
    /// </summary>
    public class EditableElementProperty : ElementProperty
    {
        public EditableElementProperty(string uniquePropertyName, DValue defaultValue)
        {
            UniquePropertyName = uniquePropertyName;
            DefaultValue = defaultValue;
        }

        public string UniquePropertyName { get; }

        public DValue DefaultValue { get; }
    }
}
