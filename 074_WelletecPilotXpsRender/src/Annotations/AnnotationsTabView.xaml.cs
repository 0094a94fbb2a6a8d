/*
 * Code-behind for the annotations tab. It passes its ViewModel to the grid and to its own
 * DataContext, and keeps the grid layout as a per-user setting. Settings are restored once on the
 * first load and saved both on unload and when dispatcher shutdown starts.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Welletec.Pilot.Common;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.XpsRender.Annotations
{
    public partial class AnnotationsTabView : ISupportSettingsSerialization
    {
        public AnnotationsTabView()
        {
            InitializeComponent();

            Loaded += AnnotationsTabView_Loaded;
            Unloaded += (s, a) => SaveState();

            // Also saves state when the dispatcher's shutdown starts, not only on unload.
            WeakEvents.SubscribeShutdownStarted(Dispatcher, this, o => o.SaveState());
        }

        private void AnnotationsTabView_Loaded(object sender, RoutedEventArgs e)
        {
            // Removing the handler first means settings are restored only on the first load, not
            // on later reloads.
            Loaded -= AnnotationsTabView_Loaded;
            SettingsSerializer.Current.Restore(this);
        }
        #region Dependency Properties

        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register("ViewModel",
                                        typeof(AnnotationsTabViewModel),
                                        typeof(AnnotationsTabView),
                                        new PropertyMetadata(null, OnViewModelChanged));

        public IAnnotationViewModel ViewModel
        {
            get { return (AnnotationsTabViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        /// <summary>
        /// The grid and the view both get the new value, so bindings in either one see the same
        /// view model.
        /// </summary>
        private static void OnViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var view = (AnnotationsTabView) d;
            view.AnnotationsListGrid.DataContext = e.NewValue;
            view.DataContext = e.NewValue;
        }

        /// <summary>
        /// Stored per user through SettingsSerializer. Reading takes a snapshot of the grid's
        /// current layout, and writing applies a saved layout.
        /// </summary>
        [SerializableSetting(StoreKind.User)]
        public GridInfoS GridInfo
        {
            get { return GridInfoS.FromGrid(AnnotationsListGrid); }
            set { GridInfoS.ApplyToGrid(AnnotationsListGrid, value); }
        }

        public string UniqueName => "AnnotationsTabViewModel";

        #endregion
        public void FillDefaultValues(Dictionary<string, object> defaultValuesByName)
        {

        }

        /// <summary>
        /// Returning false leaves stored values unconverted, whatever their version.
        /// </summary>
        public bool Convert(ref object value, int version)
        {
            return false;
        }

        private void SaveState()
        {
            SettingsSerializer.Current.Save(this);
        }
    }
}
