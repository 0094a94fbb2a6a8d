/*
 * Carries the listing parameters for CollisionResultSelector.Select: paging, text and element-type
 * filters, sort column and direction, and a state filter.
 */
using System;
using System.ComponentModel;

namespace Welletec.Pilot.BimUtils.CollisionDetector
{
    public class JournalRequest
    {
        /// <summary>
        /// With int.MaxValue as the default, an unset request places no practical limit on rows.
        /// </summary>
        public int Count { get; set; } = int.MaxValue;
        public int Skip { get; set; }
        public string SearchText { get; set; }
        public string FirstElementType { get; set; }
        public string SecondElementType { get; set; }
        public SortingPropertyName PropertyName { get; set; }
        public ListSortDirection SortDirection { get; set; }
        public Guid StateId { get; set; }
        
        /// <summary>
        /// Element types do not count here; the selector applies them only together with
        /// SearchText.
        /// </summary>
        public bool HasSearchConditions => StateId != Guid.Empty || !string.IsNullOrEmpty(SearchText);
    }
}
