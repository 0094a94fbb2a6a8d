/*
 * A settings feature for a numeric limit. The caller supplies the editor, and the only logic here
 * is validation. A value is accepted only if it is a whole number from 15 to 255 inclusive; any
 * other value raises an error instead of returning false.
 */
using System.Windows;
using Welletec.Pilot.Common;
using Welletec.Pilot.SDK;
using Welletec.Pilot.Client.Properties;
using System;

namespace Welletec.Pilot.Client.SettingsEditors
{
    class PilotStorageMaxLengthFolderNameProjectFeature : ISettingsFeature2
    {
        public PilotStorageMaxLengthFolderNameProjectFeature(string key, string title, FrameworkElement editor)
        {
            Key = key;
            Title = title;
            Editor = editor;
        }

        public string Key { get; }
        public string Title { get; }
        public FrameworkElement Editor { get; }
        public virtual void SetValueProvider(ISettingValueProvider settingValueProvider)
        {
        }

        public bool IsValid(string settingsItemValue)
        {
            // Null, a non-number such as "abc", or an out-of-range value such as 14 or 256 fails
            // either TryParse or the bounds check and falls through to the throw.
            if (int.TryParse(settingsItemValue, out int intValue) && 
                intValue >= 15 && 
                intValue <= 255)
                return true;

            // The localized message template is filled with both bounds, so the error text tells
            // the user the allowed range.
            throw new PilotException(String.Format(Resources.InvalidPilotStorageMaxLengthFolderNameMessage, 15, 255));
        }
    }
}
