/*
 * Builds ExceptionDialogViewModel instances for plain errors and for exceptions, titling them with
 * the product name read once from the given assembly at construction. Error fills in a message,
 * level and optional extra content. The two Exception overloads add the log folder path and a
 * diagnostic text that combines product info, exception details and operating-system info. If the
 * exception is an instance of any type passed in as filtered, that diagnostic text is left null.
 */
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Media;
using Welletec.Pilot.VisualElements.Properties;

namespace Welletec.Pilot.VisualElements.Dialogs
{
    public class ExceptionDialogViewModelBuilder
    {
        /// <summary>
        /// Null means no exception is filtered; matching uses IsInstanceOfType, so types derived
        /// from a listed type also match.
        /// </summary>
        private readonly System.Type[] _filteredExceptions;
        private readonly string _applicationName;
  
        public ExceptionDialogViewModelBuilder(Assembly applicationAssembly) : this(null, applicationAssembly) { }

        public ExceptionDialogViewModelBuilder(System.Type[] filteredExceptions, Assembly applicationAssembly)
        {
            _filteredExceptions = filteredExceptions;
            _applicationName = GetApplicationName(applicationAssembly);
        }

        public ExceptionDialogViewModel Error(string message, string processName, ExceptionLevel errorLevel, ImageSource icon, object additionalContent)
        {
            var title = string.Format(Resources.ErrorDialogTitleFormatString, _applicationName);
            // A non-empty process name replaces the resource-formatted title entirely, giving for
            // example "App – Import" for product App and process Import.
            if (!string.IsNullOrEmpty(processName))
            {
                title = string.Format("{0} – {1}", _applicationName, processName);
            }

            return new ExceptionDialogViewModel(null)
            {
                DialogTitle = title,
                Icon = icon,
                ExceptionLevel = errorLevel,
                Message = message,
                AdditionalContent = additionalContent
            };
        }

        public ExceptionDialogViewModel Exception(string processName, System.Exception e, ImageSource icon)
        {
            var logFolder = Common.SpecialDirectoryProvider.GetLogFolder();
            return new ExceptionDialogViewModel(null)
            {
                DialogTitle = processName,
                Icon = icon,
                AdditionalInfo = BuildAdditionalInfo(e),
                ExceptionLevel = ExceptionLevel.Exception,
                Message = e.Message,
                LogPath = logFolder
            };
        }

        /// <summary>
        /// Puts the application name into the exception title resource format and passes the result
        /// as the process name to the three-argument overload.
        /// </summary>
        public ExceptionDialogViewModel Exception(System.Exception e, ImageSource icon)
        {
            var title = string.Format(Resources.ExceptionDialogTitleFormatString, _applicationName);
            return Exception(title, e, icon);
        }

        public static string GetApplicationName(Assembly applicationAssembly)
        {
            var titleAttributes = applicationAssembly.GetCustomAttributes(typeof(AssemblyProductAttribute), false);
            // Returns an empty string when the assembly carries no AssemblyProductAttribute; when
            // one is present, only the first one found is used.
            return titleAttributes.Length > 0 ? ((AssemblyProductAttribute)titleAttributes[0]).Product : string.Empty;
        }

        private string BuildAdditionalInfo(System.Exception e)
        {
            if (_filteredExceptions != null && _filteredExceptions.Any(f => f.IsInstanceOfType(e)))
                return null;
            
            var message = new StringBuilder();
            message.AppendLine(Common.LocalEnvironment.GetProductInfo());
            message.AppendLine();
            message.AppendLine(Common.ErrorMessageBuilder.GetExceptionInfo(e));
            message.AppendLine();
            message.AppendLine(Common.LocalEnvironment.GetOperatingSystemInfo());
            return message.ToString();
        }
    }
}
