using System;
using System.Collections.Generic;
using System.Windows;

namespace Welletec.Pilot.BimViewer.Controls.Tools
{
    /// <summary>
    /// Resource dictionary loaded once per Source: windows that merge the same templates share one
    /// loaded copy instead of parsing the XAML again.
    /// </summary>
    public class SharedResourceDictionary : ResourceDictionary
    {
        private static readonly Dictionary<Uri, ResourceDictionary> _sharedDictionaries = new Dictionary<Uri, ResourceDictionary>();
        private Uri _sourceUri;

        public new Uri Source
        {
            get => _sourceUri;
            set
            {
                _sourceUri = value;
                if (!_sharedDictionaries.TryGetValue(value, out var dictionary))
                {
                    base.Source = value;
                    _sharedDictionaries.Add(value, this);
                    return;
                }
                MergedDictionaries.Add(dictionary);
            }
        }
    }
}
