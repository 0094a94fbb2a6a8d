/*
 * One-way WPF converter that turns a task's org unit positions into a prefixed label naming the
 * person who holds the position.
 */
using Welletec.Pilot.ProjectionsRepository;
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace Welletec.Pilot.Client.TasksNext.Utils
{
    class OrgUnitTaskValueConverter : IValueConverter
    {
        private readonly IProjectionsRepository _repository;
        private readonly string _prefix;
        private readonly string _defaultValue;

        public OrgUnitTaskValueConverter(IProjectionsRepository repository, string prefix, string defaultValue)
        {
            _repository = repository;
            _prefix = prefix;
            _defaultValue = defaultValue;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything other than an int array, including an unset binding, falls back to the
            // default text.
            if (!(value is int[] positions) || value == DependencyProperty.UnsetValue)
            {
                return _prefix + ": " + _defaultValue;
            }

            // Only the position with the largest id is used, and only its main occupant; if nobody
            // is found, the default text is shown.
            var person = _repository.GetPersonOnOrganisationUnit(positions.Max(), PersonOnPositionKind.Main);

            return _prefix + ": " + (person?.DisplayName ?? _defaultValue);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
