/*
 * A TabPanel whose arrange step swallows any exception thrown by the base layout and then reports
 * the full requested size as the arranged size.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Welletec.Pilot.Theme.Tools
{
    public class TabPanelEx : TabPanel
    {
        protected override Size ArrangeOverride(Size arrangeSize)
        {
            try
            {
                return base.ArrangeOverride(arrangeSize);
            }
            catch (Exception)
            {
            }
            return arrangeSize;
        }
    }
}
