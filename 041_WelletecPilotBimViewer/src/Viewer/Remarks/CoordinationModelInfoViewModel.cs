/*
 * Pairs a remarks view model, passed in, with a chats view model built here from the chat controls
 * provider. This lets a single Initialize call and a single Dispose call reach both of them.
 */
using Welletec.Pilot.BimViewer.ViewModel;
using Welletec.Pilot.SDK;
using System;

namespace Welletec.Pilot.BimViewer.Viewer.Remarks
{
    public class CoordinationModelInfoViewModel : PropertyChangedBase, IDisposable
    {
        public CoordinationModelInfoViewModel(RemarksViewModel remarksViewModel, IChatControlsProvider chatControlsProvider)
        {
            RemarksViewModel = remarksViewModel;
            CoordinationModelChatsViewModel = new CoordinationModelChatsViewModel(chatControlsProvider);
        }

        public RemarksViewModel RemarksViewModel { get; }
        public CoordinationModelChatsViewModel CoordinationModelChatsViewModel { get; }

        public void Initialize(Guid coordinationModelId)
        {
            // The chats view is set up for the model id before the remarks view model, whose
            // Initialize takes no id.
            CoordinationModelChatsViewModel.Initialize(coordinationModelId);
            RemarksViewModel.Initialize();
        }

        public void Dispose()
        {
            // The remarks view model is disposed here too, even though it was supplied from
            // outside rather than created by this class.
            RemarksViewModel.Dispose();
            CoordinationModelChatsViewModel.Dispose();
        }
    }
}
