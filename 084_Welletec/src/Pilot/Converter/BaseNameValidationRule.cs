/*
 * Checks a database name typed into a WPF binding and rejects it if it contains any character the
 * file system forbids in file names, or a space. A null value counts as valid.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Globalization;
using System.IO;

namespace Welletec.Pilot.Converter
{
    public class BaseNameValidationRule : ValidationRule
    {
        public override ValidationResult Validate(
          object value, CultureInfo cultureInfo)
        {
            if (value != null)
            {
                var invalidChars = Path.GetInvalidFileNameChars();
                var name = value.ToString();
                var wrongChars = invalidChars.Where(a => name.Contains(a));

                // The loop returns on its first pass, so only the first offending character is
                // named, taken in the order of the invalid-character array.
                foreach (var wrongChar in wrongChars)
                {
                    return new ValidationResult(false, $"Имя базы данных не должно содержать символ {wrongChar}");
                }

                if (name.Contains(' '))
                {
                    return new ValidationResult(false, $"Имя базы данных не должно содержать пробелов");
                }
            }

            return ValidationResult.ValidResult;
        }
    }
}
