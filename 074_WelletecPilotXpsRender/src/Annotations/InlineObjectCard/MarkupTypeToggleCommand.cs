/*
 * A toggle command tied to one markup type. The base command gets an empty execute action, so
 * toggling only changes state and calls onStateChanged. Equality and the hash code use MarkupType
 * alone, so two instances for the same type count as equal in collections.
 */
using System;

using Welletec.Pilot.VisualElements.Tools.Commands;

namespace Welletec.Pilot.XpsRender.Annotations.InlineObjectCard
{
    internal class MarkupTypeToggleCommand : ToggleDelegateCommand, IMarkupTypeToggleCommand
    {
        private readonly Func<bool> _canExecute;

        public MarkupTypeToggleCommand(MarkupCommandType markupType, Action<ToggleDelegateCommand> onStateChanged, Func<bool> canExecute = null)
            : base(() => { }, onStateChanged)
        {
            MarkupType = markupType;
            _canExecute = canExecute;
        }

        public MarkupCommandType MarkupType { get; }

        public override bool Equals(object obj)
        {
            return obj is MarkupTypeToggleCommand other && other.MarkupType == MarkupType;
        }

        public override int GetHashCode()
        {
            return MarkupType.GetHashCode();
        }

        /// <summary>
        /// Executable only when the base allows it and the optional predicate returns true; a null
        /// predicate counts as true. A checked command found unavailable here is unchecked.
        /// </summary>
        protected override bool CanExecute(object parameter)
        {
            var canExecute = base.CanExecute(parameter) && (_canExecute?.Invoke() ?? true);
            if (canExecute == false && IsChecked)
            {
                IsChecked = false;
            }

            return canExecute;
        }
    }
}
