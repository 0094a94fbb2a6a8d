/*
 * Builds a license request e-mail and sends it through MAPI on a background thread. SendMailAsync
 * starts an STA worker thread that runs SendMail. SendMail writes the request to a file in the
 * MAPI temp folder, attaches that file, and picks the subject and body by isFull. Full requests
 * list each product; trial requests state the requested months. A failed send raises an exception
 * through the application dispatcher rather than on the worker thread.
 */
using System.IO;
using System.Text;
using Welletec.Pilot.Common;
using Welletec.Pilot.LicenseCoreShared;
using Welletec.Pilot.MyAdmin.Properties;
using ControlsResources = Welletec.Pilot.Controls.Properties.Resources;
using Welletec.Pilot.Core;
using Welletec.Pilot.VisualElements.Tools;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace Welletec.Pilot.MyAdmin.ServerSettings.License
{
    internal sealed class LicenseRequestCreator
    {
        /// <summary>
        /// Resolved once, when the class is first used; every request file is written to this
        /// folder.
        /// </summary>
        private static readonly string MMailTempFolder = SpecialDirectoryProvider.GetMapiTempPath();

        private static void SendMail(LicenseData licenseData, bool isFull)
        {
            var mapi = new Mapi();
            mapi.AddRecipientTo("license@licensing.example");
            mapi.AddAttachment(GenerateLicenseRequestFile(licenseData));

            var messageSubject = isFull ? Resources.RequestLicenseMessageSubject : Resources.RequestTrialLicenseMessageSubject;
            var messageBody = isFull ? GetMessageBodyFull(licenseData) : GetMessageBodyTrial(licenseData);

            var sendResult = mapi.SendMail(messageSubject, messageBody);
            // Results of 0 and 1 are treated as success; only higher values are reported.
            if (sendResult > 1)
            {
                // The throw runs through the application dispatcher, not on the worker thread, and
                // the MAPI error text is kept as the inner exception.
                Application.Current.Dispatcher.RunSync(
                    () => throw new Exception(Resources.SendingMailError, new Exception(mapi.GetError(sendResult))),
                    DispatcherPriority.Normal);
            }
        }

        /// <summary>
        /// Подготавливает файл и отправляет запрос на лицензию по почте
        /// </summary>
        internal void SendMailAsync(LicenseData licenseData, bool isFull)
        {
            // The call returns at once, so the caller gets no result; failures surface only
            // through the dispatcher. As a background thread it does not keep the process alive.
            var thread = new Thread(() => SendMail(licenseData, isFull))
            {
                IsBackground = true,
                Name = GetType().Name
            };

            // This must be set before Start, since the apartment state can no longer be changed
            // once the thread is running.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        internal static string GetMessageBodyFull(LicenseData licenseData)
        {
            var request = licenseData.Request;
            var org = licenseData.OrganizationInfo;

            var stringMessage = new StringBuilder()
                .AppendLine(Resources.MailGreeting).AppendLine("")
                .AppendLine(Resources.LicenseMessageBodyBeginning);
            
            foreach (var product in request.Products)
            {
                // Example: product "X" with code "A1" and 5 workplaces gives "* X (A1) - 5 "
                // followed by the connections text.
                stringMessage.AppendLine("* " + product.ProductName + " (" + product.LicenseCode + ") - " + 
                                          product.Workplaces + " " + Resources.LicenseNumberOfConnections);
            }

            // Null and false both skip the non-commercial line.
            if (licenseData.NonCommercialUsage == true)
            {
                stringMessage.AppendLine(ControlsResources.NonCommercialUsage);
            }

            // The last field is added with Append, so the body ends without a trailing newline.
            stringMessage.AppendLine("")
                .AppendLine("* " + Resources.CompanyName + ": " + org.Name)
                .AppendLine("* " + Resources.CompanyID + ": " + org.Inn)
                .AppendLine("* " + Resources.Address + ": " + org.Address)
                .AppendLine("* " + Resources.ContactInfo + ": " + org.ContactInfo)
                .Append(
                    "* " + Resources.LicenseDeadline + ": " + request.RequestedMonths);

            return stringMessage.ToString();
        }

        internal static string GetMessageBodyTrial(LicenseData licenseData)
        {
            var org = licenseData.OrganizationInfo;

            var stringMessage = new StringBuilder()
                .AppendLine(Resources.MailGreeting).AppendLine("")
                .AppendLine(Resources.TrialLicenseMessageBodyBeginning + licenseData.Request.RequestedMonths + " " + Resources.EmailMonths)
                .AppendLine(Resources.TrialLicenseInfoMessage)
                .AppendLine("")
                .AppendLine("* " + Resources.CompanyName + ": " + org.Name)
                .AppendLine("* " + Resources.CompanyID + ": " + org.Inn)
                .AppendLine("* " + Resources.Address + ": " + org.Address)
                .Append(
                    "* " + Resources.ContactInfo + ": " + org.ContactInfo);
            
            return stringMessage.ToString();
        }

        internal static string GenerateLicenseRequestFile(LicenseData licenseData)
        {
            var fileName = Path.Combine(MMailTempFolder, licenseData.Id + ".pilotreq");

            // File.Create truncates any existing file with the same name, so a repeated Id
            // overwrites the earlier request file.
            LicenseRequestModel.SaveRequest(File.Create(fileName), licenseData);

            return fileName;
        }
    }
}
