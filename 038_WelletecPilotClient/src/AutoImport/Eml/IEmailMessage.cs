/*
 * Describes an email message with its attachment list, HTML body and lookup of values by key.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.Client.AutoImport.Eml
{
    public interface IEmailMessage
    {
        List<string> Attachments { get; }
        string HtmlBody { get; }

        string GetValue(string key);
    }
}
