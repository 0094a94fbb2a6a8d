using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.Client.Controls
{
    /// <summary>
    /// Discards what this client sent for the selected items and the server has not taken yet (the
    /// items still local), once the user confirms. The selection and the repository are read when
    /// the command runs.
    /// </summary>
    public class DiscardSentCommand : DelegateCommand
    {
        public DiscardSentCommand(IDialogService dialogService, Func<List<ISynchronizationStateModel>> getSelection, Func<IProjectionsRepository> getRepository)
            : base(() => Discard(dialogService, getSelection, getRepository), () => GetSent(getSelection).Any())
        {
        }

        private static void Discard(IDialogService dialogService, Func<List<ISynchronizationStateModel>> getSelection, Func<IProjectionsRepository> getRepository)
        {
            var sent = GetSent(getSelection);
            if (!sent.Any())
                return;

            if (dialogService.ShowActionConfirmationDialog(LocalizationResources.MenuDiscardSent, string.Format(LocalizationResources.DiscardSentConfirmationFormat, sent.Count)) != true)
                return;

            getRepository().Discard(sent.Select(x => x.StorageItem.Source).ToList());
        }

        private static List<IStorageItemModel> GetSent(Func<List<ISynchronizationStateModel>> getSelection)
        {
            return getSelection().Where(x => x.SynchronizationState == SynchronizationState.Local).OfType<IStorageItemModel>().ToList();
        }
    }
}
