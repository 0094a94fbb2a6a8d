/*
 * Tears down a WindowsFormsHost in order: detach its WinForms child, remove it from a parent Grid,
 * unregister its keyboard input site from the hosting PresentationSource through a private field,
 * dispose its internal host container through a private property, then dispose the host.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using System.Windows.Interop;

namespace Welletec.Pilot.Theme.Tools
{
    public static class WindowsFormsHostExtensions
    {
        public static void DisposeWorkaround(this WindowsFormsHost host)
        {
            host.Child = null;

            var parentGrid = host.Parent as Grid;
            if (parentGrid != null)
                parentGrid.Children.Remove(host);

            var source = PresentationSource.FromVisual(host);
            if (source != null)
            {
                var sinksField = source.GetType().GetField("_keyboardInputSinkChildren", BindingFlags.Instance | BindingFlags.NonPublic);
                if (sinksField != null)
                {
                    var sites = sinksField.GetValue(source) as IEnumerable<IKeyboardInputSite>;
                    // Returning here also skips disposing the host container and the host below.
                    if (sites == null)
                        return;

                    sites.FirstOrDefault(s => ReferenceEquals(s.Sink, host))?.Unregister();
                }
            }

            var hostContainerProperty = typeof(WindowsFormsHost).GetProperty("HostContainerInternal", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.GetProperty);
            // The null-conditional calls let a missing property or a value that is not IDisposable
            // pass without disposal.
            var hostContainer = hostContainerProperty?.GetValue(host, null) as IDisposable;
            hostContainer?.Dispose();

            host.Dispose();
        }
    }
}
