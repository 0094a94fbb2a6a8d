/*
 * Backs a tab that lists a chat's external links as an observable collection with a count badge.
 * The constructor queues one fixed item onto the UI thread, and every collection change raises a
 * change notification for CounterText.
 */
using System.Windows.Media;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Theme;
using Welletec.Pilot.Theme.Tools;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Welletec.Pilot.Controls;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.Chats.ChatInfo
{
    public class ChatUrlsViewModel : PropertyChangedBase, ICompactTabItem
    {
        private readonly IViewModelContext _viewModelContext;

        public ChatUrlsViewModel(IViewModelContext viewModelContext)
        {
            _viewModelContext = viewModelContext;
            ChatUrlsCollection = new ObservableCollection<ChatUrlItemViewModel>();
            ChatUrlsCollection.CollectionChanged += ChatUrlsCollectionOnCollectionChanged;

            viewModelContext.DialogService.OnUiThreadAsync(() =>
            {
                ChatUrlsCollection.Add(new ChatUrlItemViewModel("yandex.ru"));

            });
        }
        
        public ObservableCollection<ChatUrlItemViewModel> ChatUrlsCollection { get; }

        public string Title => Client.Properties.Resources.ExternalLinks;

        public ImageSource Icon => Icons.Instance.HyperlinkIcon;

        /// <summary>
        /// An empty collection gives null instead of "0", so no badge text is shown; one item gives
        /// "1".
        /// </summary>
        public string CounterText => ChatUrlsCollection.Any() ? ChatUrlsCollection.Count.ToString() : null;

        public bool IsCounterHighlighted => false;

        private void ChatUrlsCollectionOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            NotifyOfPropertyChange("CounterText");
        }

        public void UnsubscribeAll()
        {
            // Detaches the counter handler from the collection, so no further CounterText
            // notifications are raised.
            ChatUrlsCollection.CollectionChanged -= ChatUrlsCollectionOnCollectionChanged;
        }
    }
}
