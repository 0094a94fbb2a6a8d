/*
 * Base view model for popups drawn over the render area, exposing placement edges, size values and
 * visibility with change notification. Within each pair, Top/Bottom and Left/Right, at most one
 * edge holds a number: setting one to a value clears its opposite to NaN, and NaN means unset.
 * Show and Hide toggle Visibility, and derived classes override Hide to release resources when
 * isDisposing is true.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using Welletec.Pilot.BimViewer.ViewModel;

namespace Welletec.Pilot.BimViewer.Controls.AirspaceOverlay
{
    public abstract class AirspaceOverlayPopupBase : PropertyChangedBase, IAirspaceOverlayDrawable
    {
        /// <summary>
        /// NaN marks an edge as unset; all four edges start unset.
        /// </summary>
        private double _top = double.NaN;
        private double _left = double.NaN;
        private double _right = double.NaN;
        private double _bottom = double.NaN;
        /// <summary>
        /// Defaults to Visible, the enum's zero value.
        /// </summary>
        private Visibility _visibility;

        public virtual double Top
        {
            get => _top;
            set
            {
                // Clearing the opposite edge assigns NaN, which does not recurse back here because
                // the guard skips NaN. For example, Bottom 10 then Top 20 leaves Top 20 and Bottom
                // NaN.
                _top = value;
                if (!double.IsNaN(value) && !double.IsNaN(Bottom))
                    Bottom = double.NaN;
                NotifyOfPropertyChange();
            }
        }

        public virtual double Left
        {
            get => _left;
            set
            {
                _left = value;
                if (!double.IsNaN(value) && !double.IsNaN(Right))
                    Right = double.NaN;
                NotifyOfPropertyChange();
            }
        }

        public virtual double Right
        {
            get => _right;
            set
            {
                _right = value;
                if (!double.IsNaN(value) && !double.IsNaN(Left))
                    Left = double.NaN;
                NotifyOfPropertyChange();
            }
        }

        public virtual double Bottom
        {
            get => _bottom;
            set
            {
                _bottom = value;
                if (!double.IsNaN(value) && !double.IsNaN(Top))
                    Top = double.NaN;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// NaN unless a derived class overrides these.
        /// </summary>
        public virtual double Width => double.NaN;
        public virtual double Height => double.NaN;
        public virtual double MaxHeight => double.NaN;

        public Visibility Visibility
        {
            get => _visibility;
            set
            {
                // Unlike the edge setters, this notifies only on an actual change.
                if (_visibility == value)
                    return;

                _visibility = value;
                NotifyOfPropertyChange();
            }
        }

        public virtual void Show()
        {
            Visibility = Visibility.Visible;
        }

        public virtual void Hide(bool isDisposing)
        {
            Visibility = Visibility.Collapsed;
        }
    }
}
