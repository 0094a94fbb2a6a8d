using System;

namespace Welletec.Pilot.Client.Dialogs.SaveProjectDialog
{
    /// <summary>
    /// The end of a walk over an object tree (documents to print, objects to export): whether every
    /// load it needed succeeded.
    /// </summary>
    public class CalculationObjectsEventArgs : EventArgs
    {
        public CalculationObjectsEventArgs(bool isSuccess)
        {
            IsSuccess = isSuccess;
        }

        public bool IsSuccess { get; }
    }
}
