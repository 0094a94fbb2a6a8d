/*
 * Runs a caller's asynchronous work inside the dialog service's long-process dialog, labelled with
 * the signing process texts from the localized resources.
 */
using System;
using System.Threading.Tasks;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.Controls;
using Welletec.Pilot.XpsRender.Signatures;

namespace Welletec.Pilot.Client.Xps.Signature
{
    public class LongProcessDialogManager : ILongProcessDialogManager
    {
        private readonly IDialogService _dialogService;
        public LongProcessDialogManager(IDialogService dialogService)
        {
            _dialogService = dialogService;
        }

        public void ShowLongProcessDialog(Func<Task> func)
        {
            // The lambda ignores the argument the dialog supplies and just starts func.
            _dialogService.ShowLongProcessDialog(Resources.SigningProcessDescription, Resources.SigningProcessName,
                Resources.SigningExceptionSolution, (_) => func(), null, false);
        }
    }
}
