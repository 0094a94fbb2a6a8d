/*
 * Gives a DocumentPageView a cursor taken from an embedded assembly resource, or the arrow cursor
 * when the name is null or empty. Cursors are cached by resource name in a dictionary shared by
 * every instance, so each resource is read only the first time that name is requested.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Welletec.Pilot.XpsRender.Adorners
{
    internal class PageCursor
    {
        private readonly DocumentPageView _pageView;
        private static readonly Dictionary<string, Cursor> _cursors = new Dictionary<string, Cursor>();

        public PageCursor(UIElement adornedElement)
        {
            _pageView = adornedElement as DocumentPageView;
            if (_pageView != null)
            {
                // ForceCursor makes the page's own Cursor take precedence over the cursors of the
                // elements inside it.
                _pageView.ForceCursor = true;
            }
        }

        internal void UpdateCursor(string newCursorName)
        {
            _pageView.Cursor = string.IsNullOrEmpty(newCursorName) ? Cursors.Arrow : LoadCursor(newCursorName);
        }

        internal static Cursor LoadCursor(string newCursorName)
        {
            Cursor cursor;
            // On the first request for a name the cursor is loaded and stored; later requests with
            // the same name return that same Cursor instance.
            if (!_cursors.TryGetValue(newCursorName, out cursor))
            {
                cursor = LoadCursorCore(newCursorName);
                _cursors.Add(newCursorName, cursor);
            }

            return cursor;
        }

        private static Cursor LoadCursorCore(string icon)
        {
            var executingAssembly = Assembly.GetExecutingAssembly();
            using (var pencilStream = executingAssembly.GetManifestResourceStream(icon))
            {
                return new Cursor(pencilStream);
            }
        }
    }
}
