using System;
using System.Collections.Generic;
using System.IO;
using Welletec.Pilot.Client.AutoImport;
using Welletec.Pilot.SDK;
using Xunit;

namespace Welletec.Pilot.Tests
{
    // 038's e-mail import: an .eml file dropped into an auto-import folder becomes a document:
    // its HTML body is rendered, its attachments become source files and the header values named
    // by the folder's setting become the document's attributes.
    public class ClientJobsTests
    {
        private const string Eml =
            "From: \"Ann Lee\" <ann@example.org>\r\n" +
            "To: bob@example.org\r\n" +
            "Subject: Contract 12\r\n" +
            "Date: Mon, 7 Dec 2026 10:00:00 +0000\r\n" +
            "MIME-Version: 1.0\r\n" +
            "Content-Type: multipart/mixed; boundary=\"b1\"\r\n\r\n" +
            "--b1\r\n" +
            "Content-Type: multipart/related; boundary=\"b2\"\r\n\r\n" +
            "--b2\r\n" +
            "Content-Type: text/html; charset=utf-8\r\n\r\n" +
            "<p>See <img src=\"cid:logo1\"></p>\r\n" +
            "--b2\r\n" +
            "Content-Type: image/png; name=\"logo.png\"\r\n" +
            "Content-Disposition: inline; filename=\"logo.png\"\r\n" +
            "Content-ID: <logo1>\r\n" +
            "Content-Transfer-Encoding: base64\r\n\r\n" +
            "AQID\r\n" +
            "--b2--\r\n" +
            "--b1\r\n" +
            "Content-Type: text/plain; name=\"terms.txt\"\r\n" +
            "Content-Disposition: attachment; filename=\"terms.txt\"\r\n\r\n" +
            "pay in 30 days\r\n" +
            "--b1--\r\n";

        private class BodyRenderer : IHtmlRenderer
        {
            public string Body;
            public void RenderBody(string html, string output) => Body = html;
        }

        [Fact]
        public void Eml_file_gives_rendered_body_attachments_and_mapped_attributes()
        {
            var input = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".eml");
            File.WriteAllText(input, Eml);
            try
            {
                var converter = new EmailConverter(null);
                var setting = "<settings renderHtmlBody=\"true\"><setting EmailAttr=\"Subject\" PilotAttr=\"title\" /><setting EmailAttr=\"NoSuchHeader\" PilotAttr=\"other\" /></settings>";
                var renderer = new BodyRenderer();

                converter.ConvertEmaillToXps(setting, input, "out.xps", new List<IHtmlRenderer> { renderer }, out var sourceFiles, out var attributes);

                Assert.Equal("Contract 12", attributes["title"]);
                Assert.Equal(string.Empty, attributes["other"]);
                Assert.Contains("<b>Contract 12</b>", renderer.Body);
                Assert.Contains("ann@example.org", renderer.Body);
                // the inline image is embedded in the body and is not an attachment
                Assert.Contains("src=\"data:image/png;base64,AQID\"", renderer.Body);
                var file = Assert.Single(sourceFiles);
                Assert.Equal("terms.txt", Path.GetFileName(file));
                Assert.Contains("pay in 30 days", File.ReadAllText(file));
                File.Delete(file);
            }
            finally
            {
                File.Delete(input);
            }
        }

        [Fact]
        public void Render_flag_is_off_unless_the_setting_says_true()
        {
            var converter = new EmailConverter(null);
            Assert.False(converter.IsHtmlBodyRenderNeeded("<settings renderHtmlBody=\"yes\" />"));
            Assert.False(converter.IsHtmlBodyRenderNeeded("<settings"));
            Assert.False(converter.IsHtmlBodyRenderNeeded(null));
            Assert.True(converter.IsHtmlBodyRenderNeeded("<settings renderHtmlBody=\"True\" />"));
        }
    }
}
