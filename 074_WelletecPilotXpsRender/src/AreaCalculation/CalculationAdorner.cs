using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;

namespace Welletec.Pilot.XpsRender.AreaCalculation
{
    /// <summary>
    /// Класс адорнера
    /// </summary> 
    public class CalculationAdorner : Adorner
    {
        /// <summary>
        /// Контрол адорнера
        /// </summary>
        public readonly ICalculationControl Control;

        /// <summary>
        /// Событие удаления адорнера
        /// </summary>
        public event EventHandler DeleteEvent;
        /// <summary>
        /// Событие выбора адорнера
        /// </summary>
        public event EventHandler SelectedEvent;
        /// <summary>
        /// Событие создания адорнера
        /// </summary>
        public event EventHandler CreatedEvent;

        /// <summary>
        /// The adorner only forwards the control's events with itself as sender, so listeners can
        /// find and remove the adorner rather than the control.
        /// </summary>
        public CalculationAdorner(DocumentPageView pageView, ICalculationControl control) : base(pageView)
        {
            Control = control;
            Control.DeleteEvent += OnDeleteEvent;
            Control.SelectedEvent += OnSelectedEvent;
            Control.CreatedEvent += OnCreatedEvent;
            Control.SetPageView(pageView);
            // Registering the control as a visual child is required for it to render and receive
            // input; VisualChildrenCount and GetVisualChild must agree with this single child.
            AddVisualChild(Control.Visual);
        }

        /// <summary>
        /// Удаление визуального потомка
        /// </summary>
        internal void RemoveVisualChild()
        {
            // Must be called before the adorner is dropped from its layer, or the control stays
            // parented to it and cannot be attached elsewhere.
            Control.DeleteEvent -= OnDeleteEvent;
            Control.SelectedEvent -= OnSelectedEvent;
            Control.CreatedEvent -= OnCreatedEvent;
            RemoveVisualChild(Control.Visual);
        }

        /// <summary>
        /// Обработчик события выбора контрола
        /// </summary>
        private void OnSelectedEvent(object sender, EventArgs eventArgs)
        {
            SelectedEvent?.Invoke(this, eventArgs);
        }

        /// <summary>
        /// Обработчик события удаления контрола
        /// </summary>
        private void OnDeleteEvent(object sender, EventArgs eventArgs)
        {
            DeleteEvent?.Invoke(this, eventArgs);
        }

        /// <summary>
        /// Обработчик события создания контрола
        /// </summary>
        private void OnCreatedEvent(object sender, EventArgs eventArgs)
        {
            CreatedEvent?.Invoke(this, eventArgs);
        }

        /// <summary>
        /// Метод упорядочивания дочерних элементов
        /// </summary>
        /// <param name="finalSize">Занимаемое пространство</param>
        protected override Size ArrangeOverride(Size finalSize)
        {
            Point point = new Point();
            // Translating a point to the element itself yields the origin, so the control is
            // placed at the page view's top left at its desired size, covering the page
            // coordinates used for the points.
            point = AdornedElement.TranslatePoint(point, AdornedElement);
            Control.Arrange(new Rect(point, Control.DesiredSize));
            return finalSize;
        }

        /// <summary>
        /// Получение потомка в коллекции визуальных объектов
        /// </summary>
        /// <param name="index">Индекс потомка</param>
        protected override Visual GetVisualChild(int index)
        {
            if (index == 0)
            {
                return Control.Visual;
            }
            // Index zero is the only child; any other index is handed to the base class.
            return base.GetVisualChild(index);
        }

        /// <summary>
        /// Количество потомков в коллекции визуальных объектов
        /// </summary> 
        protected override int VisualChildrenCount => 1;

        /// <summary>
        /// Возвращает номер страницы контрола
        /// </summary>         
        public object PageNumber => Control.PageNumber;

        /// <summary>
        /// Убрать выделение с контрола
        /// </summary>
        public void Deselect()
        {
            if (Control.IsSelected)
            {
                Control.IsSelected = false;
            }
        }

        /// <summary>
        /// Останавливает создание 
        /// </summary>
        public void StopCreate()
        {
            // Only a control that is still being created is told to stop, so finished shapes are
            // left untouched.
            if (!Control.IsCreated)
            {
                Control.StopCreate();
            }
        }
    }
}
