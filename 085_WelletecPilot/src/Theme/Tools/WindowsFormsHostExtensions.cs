/*
 * Disposes a WPF WindowsFormsHost step by step: it detaches the WinForms child, removes the host
 * from a Grid parent, unregisters the host's keyboard input site from its presentation source
 * through a private field read by reflection, then disposes an internal host container and the
 * host.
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

            if (host.Parent is Grid grid)
                grid.Children.Remove(host);

            PresentationSource ps = PresentationSource.FromVisual(host);
            if (ps != null)
            {
                FieldInfo fiKeyboardInputSinkChildren = ps.GetType().GetField(
                   "_keyboardInputSinkChildren",
                   BindingFlags.Instance | BindingFlags.NonPublic);

                // If the field is absent, the unregister step is skipped and disposal still runs.
                if (fiKeyboardInputSinkChildren != null)
                {
                    if (fiKeyboardInputSinkChildren.GetValue(ps) is IEnumerable<IKeyboardInputSite> children)
                    {
                        IKeyboardInputSite sinkChild = children.FirstOrDefault(s => s.Sink == host);

                        sinkChild?.Unregister();
                    }
                    else
                    {
                        // If the field holds something other than a sequence of input sites, the
                        // method returns here and nothing is disposed.
                        return;
                    }
                }
            }
            // The property is found by name, and the null-conditional calls skip disposal when the
            // property is absent or its value is not IDisposable.
            object hostContainerInternal = typeof(WindowsFormsHost).GetProperty("HostContainerInternal", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.GetProperty)?.GetValue(host);
            (hostContainerInternal as IDisposable)?.Dispose();
            host.Dispose();
        }
    }
}
