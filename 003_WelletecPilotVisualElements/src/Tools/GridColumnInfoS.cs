/*
 * Serializable record of one DataGrid column's display position, identifier and width. It also
 * defines an attached Id property of type string, defaulting to null, that can tag a column with a
 * stable identifier.
 */
using System;
using System.Windows;
using System.Windows.Controls;


// ReSharper disable once CheckNamespace
namespace Welletec.Pilot.VisualElements.Tools
{
    [Serializable]
    public class GridColumnInfoS
    {
        /// <summary>
        /// Registered with GridColumnInfoS as owner, so it can be set on any DependencyObject
        /// through SetId and GetId.
        /// </summary>
        public static readonly DependencyProperty IdProperty = DependencyProperty.RegisterAttached("Id", typeof (string), typeof (GridColumnInfoS), new PropertyMetadata(null));

        public static void SetId(DependencyObject element, string value)
        {
            element.SetValue(IdProperty, value);
        }

        public static string GetId(DependencyObject element)
        {
            return (string) element.GetValue(IdProperty);
        }

        public int DisplayIndex { get; set; }
        public string Id { get; set; }
        public double Width { get; set; }
        /// <summary>
        /// Kept apart from Width because a DataGridLength pairs a numeric value with a unit; for
        /// example, Width 2 with Star stands for a 2* column.
        /// </summary>
        public DataGridLengthUnitType WidthUnitType { get; set; }
    }
}
