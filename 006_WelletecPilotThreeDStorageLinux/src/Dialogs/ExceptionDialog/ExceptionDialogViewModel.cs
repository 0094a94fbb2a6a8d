/*
 * Backs an error dialog: it holds the message, an icon, a log path, optional extra content and an
 * AdditionalInfo object, and builds the window title from the product name and exception level.
 * Two commands are created once in the constructor. The copy command puts the text form of
 * AdditionalInfo on the clipboard. The close command closes the dialog passed in as its parameter,
 * with a false result.
 */
using System;
using System.Reactive;
using System.Text;
using System.Windows.Input;
using Welletec.Pilot.ThreeDStorageLinux.Dialogs.Tools;
using Avalonia.Controls;
using ReactiveUI;
using TextCopy;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.ThreeDStorageLinux.Dialogs.ExceptionDialog
{
    public class ExceptionDialogViewModel
    {
        private object _additionalInfo;
        private WindowIcon _icon;
        private object _additionalContent;

        public ExceptionDialogViewModel(object additionalContent = null)
        {
            _additionalContent = additionalContent;
            _copyAdditionalInfoCommand = ReactiveCommand.Create(CopyAdditionalInfo);
            _closeCommand = ReactiveCommand.Create<PilotDialog>(Close);
        }

        public string Message { get; set; }

        public object AdditionalInfo
        {
            get { return _additionalInfo; }
            set { _additionalInfo = value; }
        }

        public ExceptionLevel ExceptionLevel { get; set; }
        public string ProductName { get; set; }

        public string DialogTitle
        {
            get
            {
                // Error and Warning both give "Error", and every other level gives "Exception";
                // for example, ProductName "P" with level Warning yields "P - Error", and a null
                // ProductName leaves just " - Error".
                var title = ExceptionLevel == ExceptionLevel.Error || ExceptionLevel == ExceptionLevel.Warning ? "Error" : "Exception";
                return $"{ProductName} - {title}";
            }
        }

        public WindowIcon Icon
        {
            get { return _icon; }
            set { _icon = value; }
        }

        public string LogPath { get; set; }

        public object AdditionalContent
        {
            get { return _additionalContent; }
            set { _additionalContent = value; }
        }

        private readonly ReactiveCommand<Unit, Unit> _copyAdditionalInfoCommand;
        private readonly ReactiveCommand<PilotDialog, Unit> _closeCommand;

        public ICommand CopyAdditionalInfoCommand => _copyAdditionalInfoCommand;
        public ICommand CloseCommand => _closeCommand;

        private bool CanSupportCommand()
        {
            return !string.IsNullOrEmpty(LogPath);
        }

        private void CopyAdditionalInfo()
        {
            // A null AdditionalInfo, or a ToString that returns null, both fall back to an empty
            // string, so the clipboard is always given a non-null string.
            var infoText = _additionalInfo != null ? _additionalInfo.ToString() ?? string.Empty : string.Empty;

            ClipboardService.SetText(infoText);
        }

        private void Close(PilotDialog window)
        {
            // The view supplies the dialog window as the command parameter, so the command needs
            // no reference to the window of its own.
            window.CloseWithResult(false);
        }


        /// <summary>
        /// True only when AdditionalInfo is set; the copy command itself does not check this and
        /// copies an empty string when there is no info.
        /// </summary>
        public bool CanCopyAdditionalInfo
        {
            get { return AdditionalInfo != null; }
        }

        /// <summary>
        /// Builds five lines: product info, a blank line, the exception details, a blank line, then
        /// operating system info.
        /// </summary>
        private string BuildAdditionalInfo(Exception e)
        {
            var message = new StringBuilder();

            message.AppendLine(LocalEnvironment.GetProductInfo());
            message.AppendLine();
            message.AppendLine(ErrorMessageBuilder.GetExceptionInfo(e));
            message.AppendLine();
            message.AppendLine(LocalEnvironment.GetOperatingSystemInfo());

            return message.ToString();
        }
    }
}
