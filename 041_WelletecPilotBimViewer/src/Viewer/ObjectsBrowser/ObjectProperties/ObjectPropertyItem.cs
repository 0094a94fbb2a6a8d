/*
 * Holds one display row: property name, formatted value and set name, optionally tagged as new or
 * old for comparison views. The ElementProperty constructor formats the value through
 * GetValueWithUnit before storing it.
 */
using Welletec.Pilot.BimViewer.Converters;
using Welletec.Pilot.BimViewer.ViewModel;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimViewer.Properties;

namespace Welletec.Pilot.BimViewer.Viewer.ObjectsBrowser.ObjectProperties
{
	public class ObjectPropertyItem: PropertyChangedBase
	{
		/// <summary>
		/// Protected so derived row types can change the value that PropertyValue returns.
		/// </summary>
		protected string _propertyValue;

		public AttributeChangedType ChangeType { get; set; } = AttributeChangedType.Undef;

		public ObjectPropertyItem(string propertyName, string propertyValue, string propertySetName)
		{
			PropertyName = propertyName;
			_propertyValue = propertyValue;
			PropertySetName = propertySetName;
		}

		public ObjectPropertyItem(ElementProperty property, string propertySetName) : this(property.Name, GetValueWithUnit(property), propertySetName)
		{
		}

		public string PropertyName { get; }

		public string PropertyValue => _propertyValue;

		public string PropertySetName { get; }

		/// <summary>
		/// A null value or an empty string gives null. A value with a bool BoolValue renders as the
		/// localized yes or no text, so true gives Resources.YesString. Any other value goes to
		/// IfcAttributeFormatter.
		/// </summary>
		protected static string GetValueWithUnit(ElementProperty property)
		{
			if (property.Value.Value != null && (!(property.Value.Value is string s) || !string.IsNullOrEmpty(s)))
			{
				if (property.Value.BoolValue is bool)
				{
					if ((bool)property.Value)
						return Resources.YesString;
					if (!(bool)property.Value)
						return Resources.NoString;
				}

				return IfcAttributeFormatter.GetFormattedText(property);
			}

			return null;
		}

		/// <summary>
		/// Sets ChangeType and returns the same instance, so a row can be built and tagged in one
		/// expression.
		/// </summary>
		public ObjectPropertyItem WithChanged(AttributeChangedType changed)
		{
		    ChangeType = changed;
			NotifyOfPropertyChange(nameof(PropertyChanged));

			return this;
		}

        public override string ToString()
        {
            return PropertyName;
        }
    }
}
