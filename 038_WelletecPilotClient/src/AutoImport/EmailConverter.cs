/*
 * Turns an .eml file into an optionally rendered HTML body, a dictionary of Pilot attributes and a
 * list of attachment files, driven by an XML settings string. The settings root may carry a
 * renderHtmlBody flag. Its setting descendants pair an EmailAttr, read from the message, with a
 * PilotAttr that becomes the output key. ConvertEmaillToXps parses the message with EmlReader,
 * renders the body through the first renderer when asked, then fills attributes and sourceFiles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Welletec.Pilot.Client.AutoImport.Eml;
using Welletec.Pilot.Common;
using Welletec.Pilot.SDK;
using log4net;

namespace Welletec.Pilot.Client.AutoImport
{
    class EmailConverter : IEmailConverter
    {
        private const string EMAIL_RENDER_HTML = "renderHtmlBody";
        private const string PILOT_ATTR = "PilotAttr";
        private const string EMAIL_ATTR = "EmailAttr";
        private const string SETTING = "setting";

        private readonly IContextThreadDispatcher _dispatcher;
        private static readonly ILog Logger = LogManager.GetLogger(typeof(EmailConverter));

        public EmailConverter(IContextThreadDispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }

        public void ConvertEmaillToXps(string emailSetting, string input, string output, List<IHtmlRenderer> emlRenderers, out List<string> sourceFiles, out Dictionary<string, string> attributes)
        {
            var htmlBodyRenderNeeded = IsHtmlBodyRenderNeeded(emailSetting);
            var reader = new EmlReader(_dispatcher);
            var message = reader.Parse(input);
            // Rendering needs the flag, a non-empty HTML body and a non-null renderer list; only
            // the first renderer is used, and an empty list renders nothing.
            if (htmlBodyRenderNeeded && !string.IsNullOrEmpty(message.HtmlBody) && emlRenderers !=null)
            {
                emlRenderers.FirstOrDefault()?.RenderBody(message.HtmlBody, output);
            }

            attributes = new Dictionary<string, string>();
            var attrMap = GetEmlAttrsMap(emailSetting);
            
            foreach (var attrKey in attrMap)
            {
                var attrValue = message.GetValue(attrKey.Key);
                // Message fields with no value are skipped. If two settings map to the same
                // PilotAttr and both fields have values, Add throws.
                if (attrValue != null)
                     attributes.Add(attrKey.Value, attrValue);
            }
            AddAttachments(out sourceFiles, message);
        }

        /// <summary>
        /// Returns true only when the root element's renderHtmlBody attribute parses as true, e.g.
        /// renderHtmlBody="True". Empty input, malformed XML, a missing attribute or an unparsable
        /// value all give false.
        /// </summary>
        public bool IsHtmlBodyRenderNeeded(string projectInfoMap)
        {
            if (!string.IsNullOrEmpty(projectInfoMap))
            {
                try
                {
                    var parent = XElement.Parse(projectInfoMap);
                    var result = false;
                    var attr = parent.Attribute(EMAIL_RENDER_HTML);
                    if (attr != null)
                        bool.TryParse(attr.Value, out result);

                    return result;
                }
                catch (XmlException)
                { }
            }

            return false;
        }

        /// <summary>
        /// Collects every setting element at any depth that has both attributes. Malformed XML is
        /// logged and yields an empty map, but a repeated EmailAttr makes ToDictionary throw an
        /// exception that is not caught here.
        /// </summary>
        private Dictionary<string, string> GetEmlAttrsMap(string projectInfoMap)
        {
            if (!string.IsNullOrEmpty(projectInfoMap))
            {
                try
                {
                    return XElement.Parse(projectInfoMap)
                        .Descendants(SETTING).Where(e => e.Attribute(EMAIL_ATTR) != null && e.Attribute(PILOT_ATTR) != null)
                        .ToDictionary(el => el.Attribute(EMAIL_ATTR).Value.ToString(), el => el.Attribute(PILOT_ATTR).Value.ToString());
                }
                catch (XmlException e)
                {
                    Logger.Error(e);
                }
            }

            return new Dictionary<string, string>();
        }

        private void AddAttachments(out List<string> sourceFiles, IEmailMessage message)
        {
            // sourceFiles receives a new list built from the message's attachments.
            var attachments = message.Attachments.ToList();
            sourceFiles = attachments;
        }
    }
}
