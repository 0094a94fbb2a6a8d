/*
 * A mutable fluent builder for dialog options. Each With method sets one property and returns this
 * same instance, so calls can be chained, and the result is read through the interface properties.
 * Multi-select starts enabled and the parent window starts as IntPtr.Zero. Checking starts
 * disabled, and the strings and checked nodes stay null until they are set.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.Client.Extensions
{
    internal class PilotDialogOptions : IPilotDialogOptions
    {
        public string Caption { get; private set; }
        public string OkButtonCaption { get; private set; }
        public IntPtr ParentWindow { get; private set; }
        public bool AllowMultiSelect { get; private set; }
        public bool AllowChecking { get; private set; }
        public IEnumerable<object> CheckedNodes { get; private set; }
        public string InfoMessage { get; private set; }

        public PilotDialogOptions()
        {
            AllowMultiSelect = true;
            ParentWindow = IntPtr.Zero;
        }
        
        public IPilotDialogOptions WithCaption(string caption)
        {
            Caption = caption;
            return this;
        }
        
        public IPilotDialogOptions WithOkButtonCaption(string okButtonCaption)
        {
            OkButtonCaption = okButtonCaption;
            return this;
        }
        
        public IPilotDialogOptions WithParentWindow(IntPtr parentWindow)
        {
            ParentWindow = parentWindow;
            return this;
        }
        
        public IPilotDialogOptions WithAllowMultiSelect(bool allowMultiSelect)
        {
            AllowMultiSelect = allowMultiSelect;
            return this;
        }
        
        public IPilotDialogOptions WithAllowChecking(bool allowChecking)
        {
            AllowChecking = allowChecking;
            return this;
        }
        
        public IPilotDialogOptions WithCheckedNodes(IEnumerable<object> nodes)
        {
            // The sequence reference is stored as given, so a lazily evaluated query is only
            // enumerated whenever CheckedNodes is read.
            CheckedNodes = nodes;
            return this;
        }
        
        public IPilotDialogOptions WithInfoMessage(string infoMessage)
        {
            InfoMessage = infoMessage;
            return this;
        }
    }
}
