/*
 * Builds an XFDF XML string of PDF annotations through fluent calls. Each Add method on
 * XfdfBuilder returns a child builder that configures one annotation element. The child's Add()
 * appends that element to the parent's list and hands the parent back for further chaining. An
 * annotation whose child Add() is never called is missing from the output. Build wraps every
 * collected element in an xfdf root with an annots section and an f element holding the file
 * reference.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Xml.Linq;

namespace Welletec.Pilot.Common.Annotations.Xfdf
{
    public class XfdfBuilder
    {
        /// <summary>
        /// Every element is created in this namespace; attributes stay unqualified.
        /// </summary>
        private readonly XNamespace _ns = "http://ns.adobe.com/xfdf/";
        private readonly List<XElement> _annotations = new List<XElement>();
        /// <summary>
        /// If SetFile is never called, Build writes an empty href.
        /// </summary>
        private string _href;

        public XfdfBuilder SetFile(string href)
        {
            _href = href;
            return this;
        }

        /// <summary>
        /// Each call creates a new child builder; nothing is recorded until that builder's Add()
        /// runs.
        /// </summary>
        public TextXfdfBuilder AddTextAnnotation() => new TextXfdfBuilder(this, _ns);
        public HighlightXfdfBuilder AddHighlight() => new HighlightXfdfBuilder(this, _ns, "highlight");
        public HighlightXfdfBuilder AddUnderline() => new HighlightXfdfBuilder(this, _ns, "underline");
        public HighlightXfdfBuilder AddStrikeOut() => new HighlightXfdfBuilder(this, _ns, "strikeout");
        public HighlightXfdfBuilder AddSquiggly() => new HighlightXfdfBuilder(this, _ns, "squiggly");
        public InkXfdfBuilder AddInk() => new InkXfdfBuilder(this, _ns);
        public FreeTextXfdfBuilder AddFreeText() => new FreeTextXfdfBuilder(this, _ns);
        public StatusXfdfBuilder AddStatus(string parentId, string status, int page)
            => new StatusXfdfBuilder(this, _ns, parentId, status, page);


        internal void AddAnnotation(XElement annotation) => _annotations.Add(annotation);

        public string Build()
        {
            // The root sets xml:space to preserve, lists the collected annotations under annots,
            // and then adds the f element.
            var root = new XElement(_ns + "xfdf",
                new XAttribute(XNamespace.Xml + "space", "preserve"),
                new XElement(_ns + "annots", _annotations),
                new XElement(_ns + "f", new XAttribute("href", _href ?? "")));

            var declaration = new XDeclaration("1.0", "UTF-8", null);
            var doc = new XDocument(declaration, root);
            // XDocument.ToString leaves out the declaration, so it is prepended by hand with a
            // newline; "UTF-8" is only text here because the result is a .NET string.
            return $"{declaration}{Environment.NewLine}{doc}";
        }

        /// <summary>
        /// TSelf lets the shared setters return the concrete builder, so a call such as
        /// WithColor(...) can be followed by WithIcon(...) on a text builder.
        /// </summary>
        public abstract class AnnotationXfdfBuilder<TSelf> : XfdfBuilderBase
            where TSelf : AnnotationXfdfBuilder<TSelf>
        {
            private readonly XfdfBuilder _parent;
            protected readonly XNamespace Ns;
            protected readonly XElement Element;

            protected AnnotationXfdfBuilder(XfdfBuilder parent, XNamespace ns, string elementName)
            {
                _parent = parent;
                Ns = ns;
                Element = new XElement(ns + elementName);
            }

            protected TSelf Self => (TSelf)this;

            /// <summary>
            /// Each setter uses SetAttributeValue, so a second call replaces the earlier value and
            /// a null value removes the attribute.
            /// </summary>
            public TSelf WithColor(string color)
            {
                Element.SetAttributeValue("color", color);
                return Self;
            }

            public TSelf WithDate(DateTime date)
            {
                // The same formatted string goes into both creationdate and date.
                var formatted = FormatPdfDate(date);
                Element.SetAttributeValue("creationdate", formatted);
                Element.SetAttributeValue("date", formatted);
                return Self;
            }

            public TSelf WithFlags(params string[] flags)
            {
                // The flags are joined with commas: WithFlags("print","nozoom") gives
                // "print,nozoom", and no arguments give an empty attribute.
                Element.SetAttributeValue("flags", string.Join(",", flags));
                return Self;
            }

            public TSelf WithName(string name)
            {
                Element.SetAttributeValue("name", name);
                return Self;
            }

            public TSelf WithPage(int page)
            {
                Element.SetAttributeValue("page", page);
                return Self;
            }

            public TSelf WithTitle(string title)
            {
                Element.SetAttributeValue("title", title);
                return Self;
            }

            public TSelf InReplyTo(string annotationId)
            {
                Element.SetAttributeValue("inreplyto", annotationId);
                return Self;
            }

            public TSelf WithReplyType(string replyType)
            {
                Element.SetAttributeValue("replyType", replyType);
                return Self;
            }

            public TSelf WithOpacity(double opacity)
            {
                Element.SetAttributeValue("opacity", FormatNumber(opacity));
                return Self;
            }

            public TSelf WithWidth(double width)
            {
                Element.SetAttributeValue("width", FormatNumber(width));
                return Self;
            }

            /// <summary>
            /// The corners are written in the given order without normalizing; for highlights,
            /// WithQuads overwrites this attribute.
            /// </summary>
            public TSelf WithRect(double x1, double y1, double x2, double y2)
            {
                Element.SetAttributeValue("rect", FormatRect(x1, y1, x2, y2));
                return Self;
            }

            public TSelf WithContent(string text)
            {                
                // Each call adds another contents child instead of replacing the first one.
                Element.Add(new XElement(Ns + "contents", text));
                return Self;
            }

            /// <summary>
            /// This is virtual so that ink builders can attach their inklist before the element is
            /// handed to the parent.
            /// </summary>
            public virtual XfdfBuilder Add()
            {
                _parent.AddAnnotation(Element);
                return _parent;
            }
        }

        public class TextXfdfBuilder : AnnotationXfdfBuilder<TextXfdfBuilder>
        {
            public TextXfdfBuilder(XfdfBuilder parent, XNamespace ns) 
                : base(parent, ns, "text") { }

            public TextXfdfBuilder WithIcon(string icon)
            {
                Element.SetAttributeValue("icon", icon);
                return Self;
            }
        }

        public class HighlightXfdfBuilder : AnnotationXfdfBuilder<HighlightXfdfBuilder>
        {
            public HighlightXfdfBuilder(XfdfBuilder parent, XNamespace ns, string elementName) : 
                base(parent, ns, elementName) 
            {
            }

            /// <summary>
            /// The two corners are sorted into one quad: (10,50,30,20) becomes left 10, bottom 20,
            /// right 30, top 50.
            /// </summary>
            public HighlightXfdfBuilder WithCoords(double x1, double y1, double x2, double y2)
            {
                var minX = Math.Min(x1, x2);
                var minY = Math.Min(y1, y2);
                var maxX = Math.Max(x1, x2);
                var maxY = Math.Max(y1, y2);

                return WithQuads(new[] { (minX, minY, maxX, maxY) });
            }

            /// <summary>
            /// With an empty sequence nothing is set; otherwise rect becomes the bounding box of
            /// all quads.
            /// </summary>
            public HighlightXfdfBuilder WithQuads(IEnumerable<(double left, double bottom, double right, double top)> quads)
            {
                var quadsList = quads.ToList();

                if (!quadsList.Any())
                    return Self;

                Element.SetAttributeValue("rect", FormatRect(quadsList.Min(q => q.left), quadsList.Min(q => q.bottom), quadsList.Max(q => q.right), quadsList.Max(q => q.top)));

                // Each quad adds eight numbers: top-left, top-right, bottom-left, bottom-right.
                // Quad (10,20,30,50) gives "10,50,30,50,10,20,30,20".
                var coordsList = quadsList.SelectMany(q => new[] { q.left, q.top, q.right, q.top, q.left, q.bottom, q.right, q.bottom });
                Element.SetAttributeValue("coords", string.Join(",", coordsList.Select(FormatNumber)));
                return Self;
            }
        }

        public class InkXfdfBuilder : AnnotationXfdfBuilder<InkXfdfBuilder>
        {
            private readonly List<string> _gestures = new List<string>();

            public InkXfdfBuilder(XfdfBuilder parent, XNamespace ns) 
                : base(parent, ns, "ink") { }

            public InkXfdfBuilder AddGesture(IEnumerable<(float x, float y)> points)
            {
                // Points become "x,y" pairs joined by semicolons, so [(1,2),(3.5,4)] gives
                // "1,2;3.5,4"; an empty gesture is skipped.
                var gesturePoints = points.Select(p => FormatNumber(p.x) + "," + FormatNumber(p.y)).ToList();
                if (gesturePoints.Any())
                    _gestures.Add(string.Join(";", gesturePoints));

                return Self;
            }

            public override XfdfBuilder Add()
            {
                // The inklist is built here from every stored gesture; with none it is written
                // empty.
                var inklist = new XElement(Ns + "inklist");
                foreach (var g in _gestures)
                {
                    inklist.Add(new XElement(Ns + "gesture", g));
                }
                Element.Add(inklist);

                return base.Add();
            }
        }

        public class FreeTextXfdfBuilder : AnnotationXfdfBuilder<FreeTextXfdfBuilder>
        {
            public FreeTextXfdfBuilder(XfdfBuilder parent, XNamespace ns)
                : base(parent, ns, "freetext") { }
        }

        /// <summary>
        /// Status builder: it has no fluent setters and on Add emits a hidden text reply to
        /// parentId that carries the state in the Review state model.
        /// </summary>
        public class StatusXfdfBuilder: XfdfBuilderBase
        {
            private readonly XfdfBuilder _parent;
            private readonly XNamespace _ns;
            private readonly string _parentId;
            private readonly string _status;
            private readonly int _page;

            public StatusXfdfBuilder(XfdfBuilder parent, XNamespace ns, string parentId, string status, int page)
            {
                _parent = parent;
                _ns = ns;
                _parentId = parentId;
                _status = status;
                _page = page;
            }

            public XfdfBuilder Add()
            {
                var element = new XElement(_ns + "text",
                    new XAttribute("name", Guid.NewGuid().ToString()),
                    new XAttribute("inreplyto", _parentId),
                    new XAttribute("flags", "hidden,print,nozoom,norotate"),
                    new XAttribute("statemodel", "Review"),
                    new XAttribute("state", _status),
                    new XAttribute("page", _page),
                    new XAttribute("rect", "0,0,0,0"));

                _parent.AddAnnotation(element);
                return _parent;
            }
        }

        public class XfdfBuilderBase
        {
            /// <summary>
            /// The date digits are printed from date as given, and the suffix comes from the local
            /// zone's offset at that date. An offset of -3h30m gives Hours -3 and Minutes -30,
            /// which become "-03'30'".
            /// </summary>
            protected string FormatPdfDate(DateTime date)
            {
                TimeSpan offset = TimeZoneInfo.Local.GetUtcOffset(date);
                string sign = offset >= TimeSpan.Zero ? "+" : "-";
                string hours = Math.Abs(offset.Hours).ToString("00");
                string minutes = Math.Abs(offset.Minutes).ToString("00");
                return string.Format("D:{0:yyyyMMddHHmmss}{1}{2}'{3}'", date, sign, hours, minutes);
            }

            /// <summary>
            /// The invariant culture keeps "." as the decimal separator, e.g. 0.5 stays "0.5" under
            /// cultures that use a comma.
            /// </summary>
            protected static string FormatNumber(double value)
                => value.ToString(CultureInfo.InvariantCulture);

            protected static string FormatRect(double x1, double y1, double x2, double y2)
                => $"{FormatNumber(x1)},{FormatNumber(y1)},{FormatNumber(x2)},{FormatNumber(y2)}";
        }
    }
}
