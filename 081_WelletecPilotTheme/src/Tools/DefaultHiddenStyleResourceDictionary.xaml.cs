/*
 * Code-behind that loads this resource dictionary's markup when it is constructed.
 */
using System.Windows;

namespace Welletec.Pilot.Theme.Tools
{
    public partial class DefaultHiddenStyleResourceDictionary : ResourceDictionary
    {
        public DefaultHiddenStyleResourceDictionary()
        {
            InitializeComponent();
        }
    }
}
