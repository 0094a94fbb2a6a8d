using System.Windows;
using System.Windows.Controls;


namespace Welletec.Pilot.Theme.Tools
{
    /// <summary>
    /// Устанвка надписи в TextBox.
    /// </summary>
    public class TextBoxHintMessageBehavior 
    {
        /// <summary>
        /// Hint message property.
        /// </summary>
        public static readonly DependencyProperty HintMessageProperty =
            DependencyProperty.RegisterAttached("HintMessage", typeof(string), typeof(TextBoxHintMessageBehavior), new PropertyMetadata(null));

        /// <summary>
        /// Получить сообщение
        /// </summary>
        /// <param name="obj">Объект для получения сообщения</param>
        /// <returns>Сообщение в TextBox</returns>
        public static string GetHintMessage(DependencyObject obj)
        {
            // These properties only store values and register no change callbacks, so whatever
            // template or style displays the hint must read them itself.
            return (string)obj.GetValue(HintMessageProperty);
        }

        /// <summary>
        /// Установить сообщение
        /// </summary>
        /// <param name="obj">Object</param>
        /// <param name="value">Текст сообщения.</param>
        public static void SetHintMessage(DependencyObject obj, string value)
        {
            obj.SetValue(HintMessageProperty, value);
        }


        /// <summary>
        /// Dependency property in which the HintMessage property stores the text containing formatting tags that
        /// should be displayed.
        /// </summary>
        public static readonly DependencyProperty FormattedTextProperty = DependencyProperty.RegisterAttached(
            "FormattedText",
            typeof(string),
            typeof(TextBoxHintMessageBehavior),
            new PropertyMetadata(null));

        /// <summary>
        /// Sets the text containing formatting tags for the HintMessage property
        /// </summary>
        /// <param name="element">The element being affected</param>
        /// <param name="value">The formatted text</param>
        public static void SetFormattedText(DependencyObject element, string value)
        {
            element.SetValue(FormattedTextProperty, value);
        }

        /// <summary>
        /// Gets the text containing formatting tags for the HintMessage property
        /// </summary>
        /// <param name="element">The element being affected</param>
        /// <returns>The formatted text</returns>
        public static string GetFormattedText(DependencyObject element)
        {
            return (string)element.GetValue(FormattedTextProperty);
        }

        /// <summary>
        /// Dependency property that indicates whether to use formats in the
        /// HintMessage property
        /// </summary>
        public static readonly DependencyProperty UseFormattedTextProperty = DependencyProperty.RegisterAttached(
            "UseFormattedText",
            typeof(bool),
            typeof(TextBoxHintMessageBehavior),
            new PropertyMetadata(false));

        /// <summary>
        /// Sets whether to use run formats in the HintMessage property
        /// </summary>
        /// <param name="element">The element being affected</param>
        /// <param name="value">The value (if true, formats are used)</param>
        public static void SetUseFormattedText(DependencyObject element, bool value)
        {
            element.SetValue(UseFormattedTextProperty, value);
        }

        /// <summary>
        /// Gets whether to use run formats in the HintMessage property
        /// </summary>
        /// <param name="element">The element being affected</param>
        /// <returns>The value (if true, formats are used)</returns>
        public static bool GetUseFormattedText(DependencyObject element)
        {
            return (bool)element.GetValue(UseFormattedTextProperty);
        }
    }


}
