/*
 * Fluent options for a position selection dialog. Caption, OK button caption, parent window,
 * multi-select and checking settings are forwarded to an inner PilotDialogOptions and read back
 * from it. The department, position and group checking flags and the checked org units are held
 * here instead. Each With method returns this same instance, so calls can be chained.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.Client.Extensions
{
    internal class PilotPositionDialogOptions : IPositionDialogOptions
    {
        private readonly PilotDialogOptions _dialogOptions;

        public PilotPositionDialogOptions()
        {
            // Department, position and group checking all start allowed. CheckedOrgUnits stays
            // null until WithCheckedOrgUnits is called.
            _dialogOptions = new PilotDialogOptions();
            AllowDepartmentChecking = true;
            AllowPositionChecking = true;
            AllowGroupChecking = true;
        }

        public string Caption => _dialogOptions.Caption;

        public string OkButtonCaption => _dialogOptions.OkButtonCaption;

        public IntPtr ParentWindow => _dialogOptions.ParentWindow;

        public bool AllowMultiSelect => _dialogOptions.AllowMultiSelect;

        public bool AllowChecking => _dialogOptions.AllowChecking;

        public bool AllowDepartmentChecking { get; private set;}

        public bool AllowPositionChecking { get; private set; }

        public bool AllowGroupChecking { get; private set; }

        public IEnumerable<int> CheckedOrgUnits { get; private set; }

        public IPositionDialogOptions WithCaption(string caption)
        {
            // The inner options' return value is discarded; returning this keeps the chain typed
            // as IPositionDialogOptions.
            _dialogOptions.WithCaption(caption);
            return this;
        }

        public IPositionDialogOptions WithOkButtonCaption(string okButtonCaption)
        {
            _dialogOptions.WithOkButtonCaption(okButtonCaption);
            return this;
        }

        public IPositionDialogOptions WithParentWindow(IntPtr parentWindow)
        {
            _dialogOptions.WithParentWindow(parentWindow);
            return this;
        }

        public IPositionDialogOptions WithAllowMultiSelect(bool allowMultiSelect)
        {
            _dialogOptions.WithAllowMultiSelect(allowMultiSelect);
            return this;
        }

        public IPositionDialogOptions WithAllowChecking(bool allowChecking)
        {
            _dialogOptions.WithAllowChecking(allowChecking);
            return this;
        }

        public IPositionDialogOptions WithAllowDepartmentChecking(bool allowDepartmentChecking)
        {
            // Stored here rather than on the inner options, so only this object's property
            // reflects it.
            AllowDepartmentChecking = allowDepartmentChecking;
            return this;
        }

        public IPositionDialogOptions WithAllowPositionChecking(bool allowPositionChecking)
        {
            AllowPositionChecking = allowPositionChecking;
            return this;
        }

        public IPositionDialogOptions WithAllowGroupChecking(bool allowGroupChecking)
        {
            AllowGroupChecking = allowGroupChecking;
            return this;
        }

        public IPositionDialogOptions WithCheckedOrgUnits(IEnumerable<int> checkedOrgUnits)
        {
            // Stored as given without copying, so a lazy sequence is enumerated again each time a
            // reader enumerates it.
            CheckedOrgUnits = checkedOrgUnits;
            return this;
        }
    }
}
