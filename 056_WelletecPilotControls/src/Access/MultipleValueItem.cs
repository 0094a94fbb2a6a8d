/*
 * Wraps an enum value with a display title and an enabled flag for list binding, and offers a
 * placeholder item that stands for several differing values at once.
 */
using Caliburn.Micro;
namespace Welletec.Pilot.Controls.Access
{
    using Welletec.Pilot.VisualElements.Tools;
    using Properties;

    public class MultipleValueItem<T> : PropertyChangedBase
        where T : System.Enum
    {
        /// <summary>
        /// The placeholder uses the enum's default value, which can equal a real member, so check
        /// IsMultipleValues to tell it apart.
        /// </summary>
        public static MultipleValueItem<T> MultipleValues()
        {
            return new MultipleValueItem<T>(default(T), Resources.MultipleValues, true, true);
        }

        public MultipleValueItem(T value, string title, bool isEnabled, bool isMultipleValues = false)
        {
            Value = value;
            Title = title;
            IsEnabled = isEnabled;
            IsMultipleValues = isMultipleValues;
        }

        public T Value { get; }

        public string Title { get; }

        public bool IsEnabled { get; }

        public bool IsMultipleValues { get; }

        /// <summary>
        /// Controls that render items through ToString show the title.
        /// </summary>
        public override string ToString()
        {
            return Title;
        }
    }
}
