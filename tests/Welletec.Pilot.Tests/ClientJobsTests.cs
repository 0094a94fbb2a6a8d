/*
 * Exercises client import and document code. EmailConverter turns an .eml file into rendered HTML,
 * attachment files and attribute values. DetectSourceFile guesses the printed file from a print
 * job name. The .docx and .odt processors write attributes into packages. Each test builds its
 * input in memory or in the temp folder, runs the code, then reopens the output to check it. The
 * input .eml is deleted in a finally block, so it is removed even when an assertion fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using Welletec.Pilot.Client.AutoImport;
using Welletec.Pilot.Client.Common.DocumentFormatProcessors;
using Welletec.Pilot.SDK;
using Xunit;

namespace Welletec.Pilot.Tests
{
    // 038's e-mail import: an .eml file dropped into an auto-import folder becomes a document:
    // its HTML body is rendered, its attachments become source files and the header values named
    // by the folder's setting become the document's attributes.
    public class ClientJobsTests
    {
        /// <summary>
        /// A multipart/related part, holding the HTML body and an inline image that the body
        /// references through its Content-ID, is nested inside a multipart/mixed part that also
        /// carries a plain-text attachment. One message therefore covers the body, inline-image and
        /// attachment cases. Each boundary line is "--" plus the boundary value, and "--b2--" then
        /// "--b1--" close the inner and outer parts in that order.
        /// </summary>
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

        /// <summary>
        /// Records the HTML it is handed and ignores the output path, so the test can inspect what
        /// the converter would render.
        /// </summary>
        private class BodyRenderer : IHtmlRenderer
        {
            public string Body;
            public void RenderBody(string html, string output) => Body = html;
        }

        // A print job named without a path is matched to the open file whose base name overlaps it
        // most; an editor's lock file ("~$...") is never taken, and two equal candidates give none.
        [Fact]
        public void Printed_file_is_guessed_from_the_job_name_without_temp_files()
        {
            var detect = new Welletec.Pilot.Client.AutoImport.DocumentTrackers.DetectSourceFile();
            var report = Path.Combine("docs", "Report.docx");

            // "Report" matches both Report.docx and its ~$ lock file. The test expects the lock
            // file to be skipped, so the real document is the only candidate and wins.
            Assert.True(detect.SearchPrintedFileName("Report", new[] { report, Path.Combine("docs", "~$Report.docx") }, out var match));
            Assert.Equal(report, match);
            // Plan.dwg and Plan.pdf overlap the job name "Plan" equally, so there is no single
            // best match and the call returns false.
            Assert.False(detect.SearchPrintedFileName("Plan", new[] { Path.Combine("a", "Plan.dwg"), Path.Combine("b", "Plan.pdf") }, out match));
        }

        [Fact]
        public void Eml_file_gives_rendered_body_attachments_and_mapped_attributes()
        {
            // A Guid-based name keeps separate runs from colliding on one temp path.
            var input = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".eml");
            File.WriteAllText(input, Eml);
            try
            {
                var converter = new EmailConverter(null);
                // renderHtmlBody="true" turns rendering on. Subject maps to title. NoSuchHeader
                // names a header the message lacks, and its attribute is expected to be present as
                // an empty string rather than left out.
                var setting = "<settings renderHtmlBody=\"true\"><setting EmailAttr=\"Subject\" PilotAttr=\"title\" /><setting EmailAttr=\"NoSuchHeader\" PilotAttr=\"other\" /></settings>";
                var renderer = new BodyRenderer();

                // sourceFiles comes back as paths of files on disk, since the test reads and
                // deletes them.
                converter.ConvertEmaillToXps(setting, input, "out.xps", new List<IHtmlRenderer> { renderer }, out var sourceFiles, out var attributes);

                Assert.Equal("Contract 12", attributes["title"]);
                Assert.Equal(string.Empty, attributes["other"]);
                // The rendered HTML is expected to carry the subject in bold and the sender's
                // address, not only the original body.
                Assert.Contains("<b>Contract 12</b>", renderer.Body);
                Assert.Contains("ann@example.org", renderer.Body);
                // the inline image is embedded in the body and is not an attachment
                Assert.Contains("src=\"data:image/png;base64,AQID\"", renderer.Body);
                // Only terms.txt counts as a source file, because the inline image is expected
                // inside the body as a data URI.
                var file = Assert.Single(sourceFiles);
                Assert.Equal("terms.txt", Path.GetFileName(file));
                Assert.Contains("pay in 30 days", File.ReadAllText(file));
                // The converter leaves attachment files on disk, so the test removes them itself.
                File.Delete(file);
            }
            finally
            {
                File.Delete(input);
            }
        }

        // Two attachments with one file name both stay, each in its own file.
        [Fact]
        public void Eml_attachments_with_one_name_keep_both_contents()
        {
            var input = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".eml");
            File.WriteAllText(input,
                "From: ann@example.org\r\nTo: bob@example.org\r\nSubject: Two\r\nMIME-Version: 1.0\r\n" +
                "Content-Type: multipart/mixed; boundary=\"b1\"\r\n\r\n" +
                "--b1\r\nContent-Type: text/plain\r\n\r\nbody\r\n" +
                "--b1\r\nContent-Type: text/plain; name=\"terms.txt\"\r\nContent-Disposition: attachment; filename=\"terms.txt\"\r\n\r\nfirst\r\n" +
                "--b1\r\nContent-Type: text/plain; name=\"terms.txt\"\r\nContent-Disposition: attachment; filename=\"terms.txt\"\r\n\r\nsecond\r\n" +
                "--b1--\r\n");
            try
            {
                // "<settings />" sets no mappings and leaves rendering off. The renderer list is
                // empty and the attributes output is discarded.
                new EmailConverter(null).ConvertEmaillToXps("<settings />", input, "out.xps", new List<IHtmlRenderer>(), out var sourceFiles, out _);

                // Two distinct paths that share the file name terms.txt mean the two attachments
                // were written into different folders, so neither overwrote the other.
                Assert.Equal(2, sourceFiles.Distinct().Count());
                Assert.All(sourceFiles, f => Assert.Equal("terms.txt", Path.GetFileName(f)));
                // The contents are expected in message order. Trim keeps the check from depending
                // on whether the line break before the next boundary is kept.
                Assert.Equal(new[] { "first", "second" }, sourceFiles.Select(f => File.ReadAllText(f).Trim()));
                sourceFiles.ForEach(File.Delete);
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
            // Only a settings document that parses and whose renderHtmlBody reads as a boolean
            // true turns rendering on. "yes" is rejected, and broken XML and null give false
            // instead of throwing. "True" passes, so the value is not matched case-sensitively.
            Assert.False(converter.IsHtmlBodyRenderNeeded("<settings renderHtmlBody=\"yes\" />"));
            Assert.False(converter.IsHtmlBodyRenderNeeded("<settings"));
            Assert.False(converter.IsHtmlBodyRenderNeeded(null));
            Assert.True(converter.IsHtmlBodyRenderNeeded("<settings renderHtmlBody=\"True\" />"));
        }

        // 038's document format processors: the object's attributes written into a .docx as custom
        // properties, and the DOCPROPERTY fields that show them refreshed.
        [Fact]
        public void Docx_gets_attributes_as_custom_properties_and_its_fields_show_them()
        {
            XNamespace w = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
            var stream = new MemoryStream();
            // leaveOpen is true so that disposing the archive writes its central directory into
            // stream while leaving the stream open for the processor.
            using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
            {
                void Put(string name, string xml) { using (var s = new StreamWriter(zip.CreateEntry(name).Open())) s.Write(xml); }
                // This is the smallest package Word's layout needs: content types, a root
                // relationship pointing at word/document.xml, and the main part itself.
                Put("[Content_Types].xml", "<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\"><Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/><Default Extension=\"xml\" ContentType=\"application/xml\"/><Override PartName=\"/word/document.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.wordprocessingml.document.main+xml\"/></Types>");
                Put("_rels/.rels", "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument\" Target=\"word/document.xml\"/></Relationships>");
                // A simple field shows DOCPROPERTY Number with the cached result "old", which the
                // processor is expected to replace.
                Put("word/document.xml", $"<w:document xmlns:w=\"{w}\"><w:body><w:p><w:fldSimple w:instr=\" DOCPROPERTY Number \\* MERGEFORMAT \"><w:r><w:t>old</w:t></w:r></w:fldSimple></w:p></w:body></w:document>");
            }

            // "Stage" has no field in the body, but it is still expected to appear as a custom
            // property.
            new DocxFormatProcessor().UpdateDocumentProperties(stream, new Dictionary<string, string> { ["Number"] = "A-12", ["Stage"] = "P" });

            // Reading a copy taken by ToArray checks exactly the bytes the processor left in the
            // stream.
            using (var zip = new ZipArchive(new MemoryStream(stream.ToArray()), ZipArchiveMode.Read))
            {
                XDocument Read(string name) { using (var s = zip.GetEntry(name).Open()) return XDocument.Load(s); }
                var body = Read("word/document.xml");
                Assert.Equal("A-12", string.Concat(body.Descendants(w + "fldSimple").Descendants(w + "t").Select(x => x.Value)));
                // The custom properties part is found by its name suffix, so the test does not fix
                // the folder it sits in.
                var props = Read(zip.Entries.Single(e => e.FullName.EndsWith("custom.xml")).FullName).Root.Elements().ToList();
                // Properties are expected in dictionary insertion order, with pid values counting
                // up from 2, the lowest pid custom properties may use.
                Assert.Equal(new[] { "Number", "Stage" }, props.Select(p => (string)p.Attribute("name")));
                Assert.Equal(new[] { "2", "3" }, props.Select(p => (string)p.Attribute("pid")));
                Assert.Equal("A-12", props[0].Value);
            }
        }

        // Word may split a field's instruction between runs inside a word; the parts join as written.
        [Fact]
        public void Docx_field_whose_keyword_is_split_across_runs_is_updated()
        {
            XNamespace w = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
            var stream = new MemoryStream();
            using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
            {
                void Put(string name, string xml) { using (var s = new StreamWriter(zip.CreateEntry(name).Open())) s.Write(xml); }
                Put("[Content_Types].xml", "<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\"><Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/><Default Extension=\"xml\" ContentType=\"application/xml\"/><Override PartName=\"/word/document.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.wordprocessingml.document.main+xml\"/></Types>");
                Put("_rels/.rels", "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument\" Target=\"word/document.xml\"/></Relationships>");
                // The instruction is split into " DOCPROP" and "ERTY Number " between the begin
                // and separate markers. Only when the two parts are joined does it read
                // DOCPROPERTY Number.
                Put("word/document.xml", $"<w:document xmlns:w=\"{w}\"><w:body><w:p>"
                    + "<w:r><w:fldChar w:fldCharType=\"begin\"/></w:r><w:r><w:instrText xml:space=\"preserve\"> DOCPROP</w:instrText></w:r>"
                    + "<w:r><w:instrText xml:space=\"preserve\">ERTY Number </w:instrText></w:r><w:r><w:fldChar w:fldCharType=\"separate\"/></w:r>"
                    + "<w:r><w:t>old</w:t></w:r><w:r><w:fldChar w:fldCharType=\"end\"/></w:r></w:p></w:body></w:document>");
            }

            new DocxFormatProcessor().UpdateDocumentProperties(stream, new Dictionary<string, string> { ["Number"] = "A-12" });

            using (var zip = new ZipArchive(new MemoryStream(stream.ToArray()), ZipArchiveMode.Read))
            using (var s = zip.GetEntry("word/document.xml").Open())
                Assert.Equal("A-12", string.Concat(XDocument.Load(s).Descendants(w + "t").Select(x => x.Value)));
        }

        // A stream that cannot seek (read from one buffer, written to another) is read into memory
        // first, and the updated .odt is written back to it.
        [Fact]
        public void Odt_on_a_stream_that_cannot_seek_gets_its_attributes_written_back()
        {
            XNamespace office = "urn:oasis:names:tc:opendocument:xmlns:office:1.0", meta = "urn:oasis:names:tc:opendocument:xmlns:meta:1.0";
            var source = new MemoryStream();
            using (var zip = new ZipArchive(source, ZipArchiveMode.Create, true))
            {
                void Put(string name, string text) { using (var s = new StreamWriter(zip.CreateEntry(name).Open())) s.Write(text); }
                // The mimetype entry is written first, as ODF packages expect.
                Put("mimetype", "application/vnd.oasis.opendocument.text");
                Put("meta.xml", $"<office:document-meta xmlns:office=\"{office}\" xmlns:meta=\"{meta}\"><office:meta><meta:user-defined meta:name=\"Number\">old</meta:user-defined></office:meta></office:document-meta>");
            }
            var written = new MemoryStream();

            // Reads come from a copy of the package and writes go to a separate buffer, so the
            // processor cannot rewind or truncate in place, and its result appears only in
            // written.
            new OdtFormatProcessor().UpdateDocumentProperties(new OneWayStream(new MemoryStream(source.ToArray()), written), new Dictionary<string, string> { ["Number"] = "A-12" });

            using (var zip = new ZipArchive(new MemoryStream(written.ToArray()), ZipArchiveMode.Read))
            using (var s = zip.GetEntry("meta.xml").Open())
                Assert.Equal("A-12", XDocument.Load(s).Descendants(meta + "user-defined").Single().Value);
        }

        /// <summary>
        /// Forwards reads to one stream and writes to another. It reports CanSeek as false and
        /// throws on Length, Position, Seek and SetLength, so any attempt to seek fails the test.
        /// </summary>
        private sealed class OneWayStream : Stream
        {
            private readonly Stream _from, _to;
            public OneWayStream(Stream from, Stream to) { _from = from; _to = to; }
            public override bool CanRead => true;
            public override bool CanSeek => false;
            public override bool CanWrite => true;
            public override long Length => throw new NotSupportedException();
            public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
            /// <summary>
            /// Writes go straight to _to, so there is nothing to flush.
            /// </summary>
            public override void Flush() { }
            public override int Read(byte[] buffer, int offset, int count) => _from.Read(buffer, offset, count);
            public override void Write(byte[] buffer, int offset, int count) => _to.Write(buffer, offset, count);
            public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
            public override void SetLength(long value) => throw new NotSupportedException();
        }
    }
}
