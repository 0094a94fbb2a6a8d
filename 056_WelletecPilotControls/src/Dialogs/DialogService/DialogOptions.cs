/*
 * Holds the settings a dialog is opened with: title, OK button caption, resizability, window
 * style, parent window handle, and selection and checking behaviour. Every constructor funnels
 * into the six-argument one. The shorter overloads fill in defaults: resizable, DialogWindow
 * style, no parent handle (IntPtr.Zero), no OK caption, and multiselect on. Three static presets
 * expose shared instances for the common cases.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.Controls.Dialogs.DialogService
{
    public class DialogOptions
    {
        /// <summary>
        /// Title only, so the result is a resizable DialogWindow with every other value defaulted
        /// as in the six-argument constructor.
        /// </summary>
        public DialogOptions(string title) : this(title, true, WindowStyle.DialogWindow)
        {
        }

        /// <summary>
        /// Leaves Title null; the default and fixed-size presets below are built through this
        /// overload.
        /// </summary>
        public DialogOptions(bool isResizable) : this(null, isResizable, WindowStyle.DialogWindow)
        {
        }

        public DialogOptions(string title, bool isResizable) : this(title, isResizable, WindowStyle.DialogWindow)
        {
        }

        public DialogOptions(string title, bool isResizable, WindowStyle windowStyle) : this(title, isResizable, windowStyle, IntPtr.Zero, null, true)
        {
        }

        /// <summary>
        /// Keeps the default resizability and style but takes a caption and a multiselect choice,
        /// e.g. ("Pick", "Select", false) gives a resizable DialogWindow captioned "Select" with
        /// single selection.
        /// </summary>
        public DialogOptions(string title, string okButtonCaption, bool allowMultiselect) : this(title, true, WindowStyle.DialogWindow, IntPtr.Zero, okButtonCaption, allowMultiselect)
        {
        }

        /// <summary>
        /// Every constructor except the seven-argument one ends here, so AllowChecking stays false
        /// and CheckedNodes and InfoMessage stay null unless set afterwards.
        /// </summary>
        public DialogOptions(string title, bool isResizable, WindowStyle windowStyle, IntPtr parentWindow, string okButtonCaption, bool allowMultiselect)
        {
            Title = title;
            OkButtonCaption = okButtonCaption;
            IsResizable = isResizable;
            WindowStyle = windowStyle;
            ParentWindow = parentWindow;
            AllowMultiselect = allowMultiselect;
        }

        /// <summary>
        /// Only this constructor sets AllowChecking, and it does so after the chained call has
        /// filled everything else.
        /// </summary>
        public DialogOptions(string title, bool isResizable, WindowStyle windowStyle, IntPtr parentWindow, string okButtonCaption, bool allowMultiselect, bool allowChecking)
            : this(title, isResizable, windowStyle, parentWindow, okButtonCaption, allowMultiselect)
        {
            AllowChecking = allowChecking;
        }

        public string Title { get; private set; }
        public string OkButtonCaption { get; private set; }
        public bool AllowMultiselect { get; private set; }
        public bool IsResizable { get; private set; }
        public WindowStyle WindowStyle { get; private set; }
        public IntPtr ParentWindow { get; private set; }
        /// <summary>
        /// Unlike the properties above, these three can be changed by any caller after
        /// construction.
        /// </summary>
        public bool AllowChecking { get; set; }
        public IEnumerable<object> CheckedNodes { get; set; }
        public string InfoMessage { get; set; }

        /// <summary>
        /// Shared instances; this is only safe because the properties the constructors set have private setters.
        /// </summary>
        private static readonly DialogOptions defaultDialogOptions = new DialogOptions(true);
        private static readonly DialogOptions fixedSizeDialogOptions = new DialogOptions(false);
        /// <summary>
        /// Matches the default preset except for the window style.
        /// </summary>
        private static readonly DialogOptions pureWindowDialogOptions = new DialogOptions(null, true, WindowStyle.PureWindow);

        public static DialogOptions DefaultDialogOptions { get { return defaultDialogOptions; } }
        public static DialogOptions FixedSizeDialogOptions { get { return fixedSizeDialogOptions; } }
        public static DialogOptions PureWindowDialogOptions { get { return pureWindowDialogOptions; } }
    }

    public enum WindowStyle
    {
        /// <summary>
        /// The explicit 0 makes DialogWindow the value of default(WindowStyle), and each following
        /// member counts up by one.
        /// </summary>
        DialogWindow = 0,
        PureWindow,
        Pilot,
        ThemeWindow
    }
}
