/*
 * A Border that finds the nearest TabControl above it and shows one ContentControl per tab item
 * container as its only child. One ContentManager per TabControl, stored as an attached property
 * on that TabControl, listens for selection and container-generation changes and swaps the
 * border's child. Each container's ContentControl is created on first selection and reused
 * afterwards, so its visual state survives switching between tabs.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Welletec.Pilot.Theme.Tools
{
     /// <summary>
     /// WPF doesn't support what was once Windows Forms bread-and-butter; preserving control state as you
     /// flip back and forth between tabs. This border binds itself to its ancestor TabControl and shows
     /// cached content for the selected tab, created once per tab container.
     /// </summary>
     public class TabsContentCachingBorder : Border
     {
          public TabsContentCachingBorder()
          {
               // Ancestor level 1 binds to the closest TabControl, and TabControlAssigned runs
               // each time the binding resolves to a new value.
               SetBinding(TabControlProperty, new Binding
               {
                    RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(TabControl), 1)
               });
          }

          [EditorBrowsable(EditorBrowsableState.Never)]
          public static readonly DependencyProperty TabControlProperty = DependencyProperty.Register(
               "TabControl", typeof(TabControl), typeof(TabsContentCachingBorder), new PropertyMetadata(null, TabControlAssigned));

          [EditorBrowsable(EditorBrowsableState.Never)]
          public TabControl TabControl
          {
               get { return (TabControl)GetValue(TabControlProperty); }
               set { SetValue(TabControlProperty, value); }
          }

          [EditorBrowsable(EditorBrowsableState.Never)]
          public static readonly DependencyProperty ContentManagerProperty = DependencyProperty.RegisterAttached(
               "ContentManager", typeof(ContentManager), typeof(TabsContentCachingBorder), new PropertyMetadata(null));

          [EditorBrowsable(EditorBrowsableState.Never)]
          public static void SetContentManager(DependencyObject element, ContentManager value)
          {
               element.SetValue(ContentManagerProperty, value);
          }
          [EditorBrowsable(EditorBrowsableState.Never)]
          public static ContentManager GetContentManager(DependencyObject element)
          {
               return (ContentManager)element.GetValue(ContentManagerProperty);
          }

          [EditorBrowsable(EditorBrowsableState.Never)]
          public static readonly DependencyProperty CachedContentProperty = DependencyProperty.RegisterAttached(
               "CachedContent", typeof(ContentControl), typeof(TabsContentCachingBorder), new PropertyMetadata(null));

          [EditorBrowsable(EditorBrowsableState.Never)]
          public static void SetCachedContent(DependencyObject element, ContentControl value)
          {
               element.SetValue(CachedContentProperty, value);
          }

          [EditorBrowsable(EditorBrowsableState.Never)]
          public static ContentControl GetCachedContent(DependencyObject element)
          {
               return (ContentControl)element.GetValue(CachedContentProperty);
          }

          private static void TabControlAssigned(DependencyObject sender, DependencyPropertyChangedEventArgs e)
          {
               var container = (TabsContentCachingBorder)sender;
               // When the binding resolves to null this cast yields null and there is nothing to
               // manage.
               var tabControl = (TabControl)e.NewValue;
               if (tabControl == null) return;

               InvalidateContentManager(tabControl, container);
          }

          /// <summary>
          /// Reuses a manager already attached to the TabControl. A later border bound to the same
          /// TabControl therefore takes over from the earlier one instead of adding more event
          /// subscriptions, and the child is refreshed straight afterwards.
          /// </summary>
          private static void InvalidateContentManager(TabControl tabControl, Decorator container)
          {
               var contentManager = GetContentManager(tabControl);
               if (contentManager != null)
               {
                    contentManager.ReplaceContainer(container);
               }
               else
               {
                    contentManager = new ContentManager(tabControl, container);
                    SetContentManager(tabControl, contentManager);
               }
               contentManager.UpdateSelectedTab();
          }

          public class ContentManager
          {
               private readonly Selector _selector;
               /// <summary>
               /// The only mutable state; it changes only through ReplaceContainer.
               /// </summary>
               private Decorator _border;

               public ContentManager(Selector selector, Decorator border)
               {
                    _selector = selector;
                    _border = border;

                    // Both handlers stay subscribed for the selector's lifetime. The generator
                    // handler waits for ContainersGenerated because ContainerFromItem returns null
                    // before that status is reached.
                    _selector.SelectionChanged += (sender, args) => UpdateSelectedTab();
                    _selector.ItemContainerGenerator.StatusChanged += (sender, args) =>
                    {
                         if (_selector.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
                              UpdateSelectedTab();
                    };
               }

               public void ReplaceContainer(Decorator newBorder)
               {
                    // Empties the old border first, because a WPF element can have only one
                    // parent. Cached content left there could make the next UpdateSelectedTab fail
                    // when the new border takes it as its child. The new border stays empty until
                    // UpdateSelectedTab runs.
                    if (_border == newBorder)
                         return;
                    _border.Child = null;
                    _border = newBorder;
               }

               public void UpdateSelectedTab()
               {
                    // When nothing is selected or the container is missing, this sets null and
                    // empties the border.
                    _border.Child = GetCurrentContent();
               }

               private ContentControl GetCurrentContent()
               {
                    var selectedItem = _selector.SelectedItem;
                    if (selectedItem == null) return null;

                    var selectedContainer = _selector.ItemContainerGenerator.ContainerFromItem(selectedItem);
                    // Returns null when the selected item's container is not generated yet,
                    // leaving the border empty until the containers are generated.
                    if (selectedContainer == null) return null;

                    // The cache lives on the item container, so each tab keeps one ContentControl
                    // for as long as its container exists.
                    var cachedContent = GetCachedContent(selectedContainer);
                    if (cachedContent == null)
                    {
                         // The DataContext is the selected item, so the empty binding below, which
                         // binds to DataContext, makes the item itself the content.
                         cachedContent = new ContentControl {DataContext = selectedItem};
                         // When the items are TabItems, each item is its own container, and its
                         // Content and ContentTemplate are shown through a new presenter.
                         var tabItem = selectedItem as TabItem;
                         if (tabItem != null)
                              cachedContent.Content = new ContentPresenter {Content = tabItem.Content, ContentTemplate = tabItem.ContentTemplate};
                         else
                              cachedContent.SetBinding(ContentControl.ContentProperty, new Binding());
                         SetCachedContent(selectedContainer, cachedContent);
                    }

                    return cachedContent;
               }
          }
     }
}
