/*
 * Wraps one annotation markup as a list entry with an icon, a caption and a selection flag. The
 * icon and caption come from the markup's subtype, line endings and border flags. These are mapped
 * to a command type and looked up through AnnotationInlineObjectCardViewModel. Update repeats this
 * lookup for a changed container. Selection changes go through the owning list view model, which
 * is told to unselect all before an item is selected and is told of every change with the
 * annotation id and markup id.
 */
using System;

using System.Windows.Media;

using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.Markups;
using Welletec.Pilot.DataClasses.Markups.Primitives;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.XpsRender.Annotations.InlineObjectCard
{
    public class MarkupListItem : PropertyChangedBase
    {
        private readonly IAnnotationMarkupsListViewModel _markupsListViewModel;
        private bool _isSelected;
        public MarkupListItem(IAnnotationMarkupsListViewModel markupsListViewModel, AnnotationContainer markup)
        {
            _markupsListViewModel = markupsListViewModel;
            Markup = markup;
            // Id and Markup are fixed here. Update only refreshes Icon and Caption from the
            // container it receives.
            Id = Markup.Id;
            Update(Markup);
        }

        public void Update(AnnotationContainer updated)
        {
            var (icon, caption) = GetMarkupResources(updated);
            Icon = icon;
            NotifyOfPropertyChange(() => Icon);
            Caption = caption;
            NotifyOfPropertyChange(() => Caption);
        }

        public AnnotationContainer Markup { get; }
        public int Id { get; }
        public ImageSource Icon { get; private set; }
        public string Caption { get; private set; }
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                // Returning on an equal value avoids repeat notifications and repeat selection
                // callbacks to the list view model.
                if (_isSelected == value)
                {
                    return;
                }

                // UnselectAll runs while this item's flag is still false, so the clearing pass
                // sees this item as unselected.
                if (value)
                {
                    _markupsListViewModel.UnselectAll();
                }

                _isSelected = value;
                NotifyOfPropertyChange(() => IsSelected);
                // Fires after the flag and notification, for both selecting and deselecting, and
                // passes the new value.
                _markupsListViewModel.OnMarkupSelectionChanged(Markup.AnnotationId, Id, value);
            }
        }

        /// <summary>
        /// The line endings are split into start and end parts, and the flags are converted to a
        /// BorderEffect, before they are mapped to a command type.
        /// </summary>
        private (ImageSource, string) GetMarkupResources(AnnotationContainer container)
        {
            return AnnotationInlineObjectCardViewModel.GetMarkupResources(ToCommandType(
                                                                              container.Markup.Subtype,
                                                                              MarkupFactory.ExtractStartEnding(
                                                                                  container.Markup.LineEndings),
                                                                              MarkupFactory.ExtractEndEnding(
                                                                                  container.Markup.LineEndings),
                                                                              BorderEffectConverter.FromFlags(
                                                                                  container.Markup.Flags)));
        }

        /// <summary>
        /// Most subtypes map one to one, and Text maps to Point. Line becomes Arrow only when the
        /// end ending is OpenArrow; the start ending is ignored. Polyline and Polygon both become
        /// Cloud when the border effect is Cloud. Any other subtype throws ArgumentException, which
        /// surfaces from the constructor or from Update.
        /// </summary>
        private MarkupCommandType ToCommandType(MarkupSubtype type, MarkupLineEndings startLineEnding,
                                                MarkupLineEndings endLineEnding, BorderEffect borderEffect)
        {
            switch (type)
            {
                case MarkupSubtype.Text:
                    return MarkupCommandType.Point;
                case MarkupSubtype.Ink:
                    return MarkupCommandType.Ink;
                case MarkupSubtype.Highlight:
                    return MarkupCommandType.Highlight;
                case MarkupSubtype.Underline:
                    return MarkupCommandType.Underline;
                case MarkupSubtype.StrikeOut:
                    return MarkupCommandType.StrikeOut;
                case MarkupSubtype.Line:
                    return endLineEnding == MarkupLineEndings.OpenArrow ? MarkupCommandType.Arrow : MarkupCommandType.Line;
                case MarkupSubtype.Rectangle:
                    return MarkupCommandType.Rectangle;
                case MarkupSubtype.Ellipse:
                    return MarkupCommandType.Ellipse;
                case MarkupSubtype.Polyline:
                    return borderEffect == BorderEffect.Cloud ? MarkupCommandType.Cloud : MarkupCommandType.Polyline;
                case MarkupSubtype.Polygon:
                    return borderEffect == BorderEffect.Cloud ? MarkupCommandType.Cloud : MarkupCommandType.Polygon;
                default:
                    throw new ArgumentException($"Unknown MarkupSubtype: {type}");
            }
        }
    }
}
