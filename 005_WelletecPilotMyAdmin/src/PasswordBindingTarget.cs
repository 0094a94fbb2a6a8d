/*
 * Lets a WPF PasswordBox take part in data binding through a SecureString attached property.
 * Setting Enable hooks the box's PasswordChanged event so every edit copies SecurePassword into
 * that property. Setting the property from a binding converts it to plain text and writes it back
 * into the box, so the value flows both ways.
 */
using System.Security;
using System.Windows;
using System.Windows.Controls;
using Welletec.Pilot.Common.DataProtection;

namespace Welletec.Pilot.MyAdmin
{
    internal class PasswordBindingTarget
    {
        /// <summary>
        /// The change callback casts the target to PasswordBox, so this property can only be
        /// attached to a PasswordBox.
        /// </summary>
        public static readonly DependencyProperty EnableProperty =
            DependencyProperty.RegisterAttached("Enable",
                                                typeof(bool),
                                                typeof(PasswordBindingTarget),
                                                new PropertyMetadata(false, Enable));

        public static readonly DependencyProperty SecureStringProperty =
            DependencyProperty.RegisterAttached("SecureString",
                                                typeof(SecureString),
                                                typeof(PasswordBindingTarget),
                                                new PropertyMetadata(null, SecureStringChanged));

        public static void SetSecureString(DependencyObject obj, SecureString value)
        {
            obj.SetValue(SecureStringProperty, value);
        }

        public static SecureString GetSecureString(DependencyObject obj)
        {
            return (SecureString)obj.GetValue(SecureStringProperty);
        }

        public static void SetEnable(DependencyObject obj, bool value)
        {
            obj.SetValue(EnableProperty, value);
        }

        public static bool GetEnable(DependencyObject obj)
        {
            return (bool)obj.GetValue(EnableProperty);
        }

        private static void Enable(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var passwordBox = (PasswordBox)sender;
            // Setting the property here also runs SecureStringChanged for the same box.
            passwordBox.PasswordChanged += (s, a) => passwordBox.SetValue(SecureStringProperty, passwordBox.SecurePassword);
        }

        private static void SecureStringChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var passwordBox = (PasswordBox)sender;
            var unsecureString = ((SecureString)e.NewValue).ConvertToUnsecureString();
            // When the change came from typing, the text already matches, so Password is not
            // reassigned and PasswordChanged is not raised again in a loop.
            if (passwordBox.Password != unsecureString)
            {
                passwordBox.Password = unsecureString;
            }
        }
    }
}
