/*
 * Parses and edits the XAML TextBlock markup that describes a floating text label.
 * TextBlockXamlHandler rewrites one TextBlock string so that its text sits between an opening and
 * a closing tag, taking the text from the Text attribute when the element has no content.
 * TextLabel parses that rewritten string into an XElement and exposes its attributes as typed
 * properties that read and write the element directly. TextLabelList builds labels from the
 * TextBlock children of a root element, and can copy position and alignment attributes from one
 * list onto another by index.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;
using System.Xml.Linq;
using Welletec.Pilot.XpsRender.Tools;

namespace Welletec.Pilot.XpsRender.BarcodeLabels
{
    /// <summary>
    /// Works on the markup as raw text through one StringBuilder and regular expressions; each
    /// constructor step edits the same builder, so the steps depend on running in their set order.
    /// </summary>
    public class TextBlockXamlHandler
    {
        #region Private fields

        private readonly StringBuilder _textBlockXaml;

        /// <summary>
        /// Singleline lets the dot match newlines, so content that spans several lines is still
        /// captured between the tags.
        /// </summary>
        private readonly RegexOptions _options = RegexOptions.Compiled | RegexOptions.Singleline;

        #endregion

        #region Constructors

        /// <summary>
        /// Example: &lt;TextBlock Text="Abc"/&gt; has no closing tag, so the content cut finds
        /// nothing; the attribute cut returns "Abc" and leaves &lt;TextBlock /&gt;, which becomes
        /// &lt;TextBlock &gt;&lt;/TextBlock&gt;, and SetValue gives &lt;TextBlock
        /// &gt;Abc&lt;/TextBlock&gt;.
        /// </summary>
        public TextBlockXamlHandler(string textBlockXml)
        {
            // Null or empty input becomes an empty open/close pair, which yields an empty Value.
            _textBlockXaml = string.IsNullOrEmpty(textBlockXml) ? new StringBuilder("<TextBlock></TextBlock>") : new StringBuilder(textBlockXml);

            // Content is cut before the attribute is read, so content wins: <TextBlock
            // Text="A">B</TextBlock> gives Value "B" and the markup <TextBlock >B</TextBlock>.
            Value = CutTextBlockValue();
            // The attribute is removed even when its value goes unused, so the resulting markup
            // does not carry both a Text attribute and inner text.
            var textAttributeValue = CutTextAttribute();
            // Must run before SetValue, which inserts the text in front of a closing tag.
            MakeNormalTextBlock();

            if (string.IsNullOrEmpty(Value))
            {
                Value = textAttributeValue;
            }

            SetValue(Value);
        }

        #endregion

        #region Public proxy properties

        /// <summary>
        /// Content-derived text has leading and trailing CR/LF removed; text taken from the
        /// attribute is kept as written.
        /// </summary>
        public string Value { get; }

        #endregion

        public string GetNormalTextBlockXaml()
        {
            return _textBlockXaml.ToString();
        }

        /// <summary>
        /// Trims only carriage returns and line feeds at both ends; spaces and tabs are kept.
        /// </summary>
        private static string RemoveNewLines(string text)
        {
            return text.Trim('\r', '\n');
        }

        /// <summary>
        /// StringBuilder.Replace acts on every closing TextBlock tag in the markup, and the value
        /// is inserted exactly as given.
        /// </summary>
        private void SetValue(string value)
        {
            _textBlockXaml.Replace("</TextBlock>", value + "</TextBlock>");
        }

        /// <summary>
        /// Matches only an opening tag followed later by a closing tag, so a self-closing element
        /// returns false.
        /// </summary>
        private bool IsNormalTextBlock(string xml)
        {
            Regex r = new Regex(
                @"<TextBlock(.*?)>(.*?)</TextBlock>"
                , _options
            );

            return r.IsMatch(xml);
        }

        /// <summary>
        /// The lookbehind and lookahead keep the quotes out of the match, so Text="Lot 5" returns
        /// "Lot 5" and the whole attribute, quotes included, is then removed; returns empty when
        /// there is no Text attribute.
        /// </summary>
        private string CutTextAttribute()
        {
            Regex r = new Regex(
                @"(?<=Text=\"")(.*?)(?=\"")"
                , _options
            );

            var xmlStr = _textBlockXaml.ToString();
            if (r.IsMatch(xmlStr))
            {
                string match = r.Match(xmlStr).Value;
                _textBlockXaml.Replace("Text=\"" + match + "\"", "");
                return match;
            }

            return string.Empty;
        }

        /// <summary>
        /// The greedy value group runs to the last closing tag, so everything between the first
        /// opening tag and the final &lt;/TextBlock&gt; is taken as the value.
        /// </summary>
        private string CutTextBlockValue()
        {
            Regex r = new Regex(
                @"(<TextBlock(.*?)>)(?<value>(.*))(</TextBlock>)"
                , _options
            );

            var xmlStr = _textBlockXaml.ToString();
            if (r.IsMatch(xmlStr))
            {
                var group = r.Match(xmlStr).Groups["value"];
                string match = group.Value;
                // Empty content leaves the markup unchanged and returns empty, which lets the Text
                // attribute supply the value.
                if (!string.IsNullOrEmpty(match))
                {
                    // This removes only the matched content between the tags, leaving any copy
                    // inside attributes untouched.
                    _textBlockXaml.Remove(group.Index, group.Length);
                    return RemoveNewLines(match);
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Rewrites a self-closing tag as an open/close pair by replacing the "/&gt;" text; markup
        /// that already has a closing tag is left alone.
        /// </summary>
        private void MakeNormalTextBlock()
        {
            if (!IsNormalTextBlock(_textBlockXaml.ToString()))
            {
                _textBlockXaml.Replace("/>", @"></TextBlock>");
            }
        }
    }

    /// <summary>
    /// Every property reads or writes an attribute of TextLabelXElement, so changes show up in that
    /// element at once and in any markup produced from it.
    /// </summary>
    public class TextLabel
    {
        #region Constructors

        /// <summary>
        /// The handler runs before parsing and moves any Text attribute into the element content,
        /// so Text reads null on a newly built label and Value holds its text.
        /// </summary>
        public TextLabel(string xml)
        {
            var handler = new TextBlockXamlHandler(xml);
            Value = handler.Value;

            xml = handler.GetNormalTextBlockXaml();
            XElement xElement = GetXElement(xml);

            TextLabelXElement = xElement;

            // Runs after TextLabelXElement is set because the alignment getters and offset setters
            // all read or write that element.
            SetBaseSides();
        }

        /// <summary>
        /// Gives an explicit zero offset on the anchored side when none is present. Example: a
        /// label without HorizontalAlignment reads as Left, so a missing Canvas.Left becomes 0, and
        /// VerticalAlignment="Bottom" without Canvas.Bottom gets Canvas.Bottom=0.
        /// </summary>
        private void SetBaseSides()
        {
            switch (HorizontalAlignment)
            {
                case HorizontalAlignment.Left:
                    if (string.IsNullOrEmpty(LeftValue))
                        Left = 0;
                    break;
                case HorizontalAlignment.Right:
                    if (string.IsNullOrEmpty(RightValue))
                        Right = 0;
                    break;
                case HorizontalAlignment.Center:
                case HorizontalAlignment.Stretch:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            switch (VerticalAlignment)
            {
                case VerticalAlignment.Top:
                    if (string.IsNullOrEmpty(TopValue))
                        Top = 0;
                    break;
                case VerticalAlignment.Bottom:
                    if (string.IsNullOrEmpty(BottomValue))
                        Bottom = 0;
                    break;
                case VerticalAlignment.Center:
                case VerticalAlignment.Stretch:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        #endregion

        #region Public proxy properties

        public XElement TextLabelXElement { get; }

        /// <summary>
        /// A missing or unknown value reads as NoWrap.
        /// </summary>
        public TextWrapping TextWrapping
        {
            get
            {
                return GetWrapAttribute("TextWrapping");
            }
            set
            {
                SetWrapValue("TextWrapping", value);
            }
        }

        /// <summary>
        /// Reads 0 both when the attribute is missing and when its text does not parse.
        /// </summary>
        public double FontSize
        {
            get { return GetDoubleAttribute("FontSize"); }
            set { SetAttributeValue("FontSize", value); }
        }

        /// <summary>
        /// Falls back to Arial when the attribute is missing or empty; the setter stores the
        /// family's string form.
        /// </summary>
        public FontFamily FontFamily
        {
            get
            {
                var value = GetStringAttribute("FontFamily");
                if (string.IsNullOrEmpty(value))
                {
                    return new FontFamily("Arial");
                }

                return new FontFamily(value);
            }
            set { SetFontAttributeValue("FontFamily", value); }
        }

        /// <summary>
        /// Missing or unknown text reads as Left, and the getter never returns Stretch, because the
        /// setter writes Stretch as Left.
        /// </summary>
        public HorizontalAlignment HorizontalAlignment
        {
            get { return GetHorizontalAlignmentAttribute("HorizontalAlignment"); }
            set { SetHorizontalAlignmentAttribute("HorizontalAlignment", value); }
        }

        /// <summary>
        /// Missing or unknown text reads as Top; the setter writes Stretch as Top, so Stretch does
        /// not survive a round trip.
        /// </summary>
        public VerticalAlignment VerticalAlignment
        {
            get { return GetVerticalAlignmentAttribute("VerticalAlignment"); }
            set { SetVerticalAlignmentAttribute("VerticalAlignment", value); }
        }

        /// <summary>
        /// False when the attribute is missing; text other than a boolean makes bool.Parse throw
        /// FormatException.
        /// </summary>
        public bool Floating
        {
            get { return GetBoolAttribute("Floating"); }
            set { SetAttributeValue("Floating", value); }
        }

        public double Width
        {
            get { return GetDoubleAttribute("Width"); }
            set { SetAttributeValue("Width", value); }
        }

        public double Height
        {
            get { return GetDoubleAttribute("Height"); }
            set { SetAttributeValue("Height", value); }
        }

        /// <summary>
        /// FloatingElementsReaderWriter uses this flag to drop labels whose text is blank after
        /// formatting.
        /// </summary>
        public bool HideIfEmptyValue
        {
            get { return GetBoolAttribute("HideIfEmptyValue"); }
            set { SetAttributeValue("HideIfEmptyValue", value); }
        }

        /// <summary>
        /// Raw attribute text, or null when the attribute is absent.
        /// </summary>
        public string PageRange
        {
            get { return GetStringAttribute("PageRange"); }
            set { SetAttributeValue("PageRange", value); }
        }

        /// <summary>
        /// An attribute holding "NaN" parses to NaN and is reported as 0, just like a missing or
        /// unparseable angle.
        /// </summary>
        public double Angle
        {
            get
            {
                var angle = GetDoubleAttribute("Angle");
                return double.IsNaN(angle) ? 0 : angle;
            }
            set { SetAttributeValue("Angle", value); }
        }

        /// <summary>
        /// Raw offset text, or null when absent; SetBaseSides uses these to tell a missing offset
        /// from an explicit zero.
        /// </summary>
        public string TopValue
        {
            get { return GetStringAttribute("Canvas.Top"); }
        }

        public string LeftValue
        {
            get { return GetStringAttribute("Canvas.Left"); }
        }

        public string RightValue
        {
            get { return GetStringAttribute("Canvas.Right"); }
        }

        public string BottomValue
        {
            get { return GetStringAttribute("Canvas.Bottom"); }
        }

        /// <summary>
        /// Write-only: NaN removes the attribute, and any other value is stored in XElement's
        /// invariant text form, e.g. 12.5 becomes "12.5".
        /// </summary>
        public double Top
        {
            set { SetOffsetAttributeDouble("Canvas.Top", value); }
        }

        public double Left
        {
            set { SetOffsetAttributeDouble("Canvas.Left", value); }
        }

        public double Right
        {
            set { SetOffsetAttributeDouble("Canvas.Right", value); }
        }

        public double Bottom
        {
            set { SetOffsetAttributeDouble("Canvas.Bottom", value); }
        }

        public string Text
        {
            get { return GetStringAttribute("Text"); }
            set { SetAttributeValue("Text", value); }
        }

        /// <summary>
        /// Read-only flag that is false when the attribute is absent.
        /// </summary>
        public bool KeepWithinPageBounds
        {
            get { return GetBoolAttribute("KeepWithinPageBounds"); }
        }

        #region Nameless properties

        /// <summary>
        /// Captured once by the constructor; later edits to the element content do not change it.
        /// </summary>
        public string Value { get; }

        /// <summary>
        /// Unlike the other enum properties this getter has no fallback, so reading it throws when
        /// the attribute is missing.
        /// </summary>
        public TextAlignment TextAlignment
        {
            get { return GetTextAlignmentAttribute("TextAlignment"); }
            set { SetTextAlignmentAttribute("TextAlignment", value); }
        }

        #endregion

        #endregion

        #region Public static methods

        /// <summary>
        /// Removes all six positioning attributes, centre ones included, and ignores any that are
        /// absent; alignment attributes are kept.
        /// </summary>
        public void ClearOffsetsToLabel()
        {
            RemoveAttribute(TextLabelXElement, "Canvas.Left");
            RemoveAttribute(TextLabelXElement, "Canvas.Top");
            RemoveAttribute(TextLabelXElement, "Canvas.Bottom");
            RemoveAttribute(TextLabelXElement, "Canvas.Right");
            RemoveAttribute(TextLabelXElement, "Canvas.Center.X");
            RemoveAttribute(TextLabelXElement, "Canvas.Center.Y");
        }

        /// <summary>
        /// Wraps each brace placeholder in square brackets, matching lazily so "{a}{b}" becomes
        /// "[{a}][{b}]".
        /// </summary>
        public static string GetWrappedSquareBrackets(string str)
        {
            string search = @"(?<match>(\{(.*?)\}))";
            string replace = @"[${match}]";
            string replaced = Regex.Replace(str, search, replace);
            return replaced;
        }

        /// <summary>
        /// Reverses GetWrappedSquareBrackets: "Lot [{Batch}]" becomes "Lot {Batch}"; braces that
        /// are not bracketed stay as they are.
        /// </summary>
        public static string GetUnwrappedSquareBrackets(string str)
        {
            string search = @"(\[\{(?<match>(.*?))\}\])";
            string replace = @"{${match}}";
            string replaced = Regex.Replace(str, search, replace);
            return replaced;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// The null-conditional call makes removing an absent attribute a no-op.
        /// </summary>
        public static void RemoveAttribute(XElement element, string attrName)
        {
            element.Attribute(attrName)?.Remove();
        }

        /// <summary>
        /// XElement.Parse throws XmlException when the markup is not well-formed.
        /// </summary>
        private XElement GetXElement(string xml)
        {
            return XElement.Parse(xml);
        }

        /// <summary>
        /// Matching is case-sensitive, so "left" or "Stretch" falls through to Left.
        /// </summary>
        private HorizontalAlignment GetHorizontalAlignmentAttribute(string attributeName)
        {
            switch (GetStringAttribute(attributeName))
            {
                case "Left":
                    return HorizontalAlignment.Left;
                case "Right":
                    return HorizontalAlignment.Right;
                case "Center":
                    return HorizontalAlignment.Center;
                default:
                    return HorizontalAlignment.Left;
            }
        }

        private VerticalAlignment GetVerticalAlignmentAttribute(string attributeName)
        {
            switch (GetStringAttribute(attributeName))
            {
                case "Top":
                    return VerticalAlignment.Top;
                case "Bottom":
                    return VerticalAlignment.Bottom;
                case "Center":
                    return VerticalAlignment.Center;
                default:
                    return VerticalAlignment.Top;
            }
        }

        /// <summary>
        /// A null string from a missing attribute also reaches the default branch and throws.
        /// </summary>
        private TextAlignment GetTextAlignmentAttribute(string attributeName)
        {
            var str = GetStringAttribute(attributeName);
            switch (str)
            {
                case "Left":
                    return TextAlignment.Left;
                case "Right":
                    return TextAlignment.Right;
                case "Center":
                    return TextAlignment.Center;
                case "Justify":
                    return TextAlignment.Justify;
                default:
                    throw new ArgumentOutOfRangeException(nameof(str), str, null);
            }
        }

        private void SetTextAlignmentAttribute(string attributeName, TextAlignment textAlignment)
        {
            switch (textAlignment)
            {
                case TextAlignment.Left:
                    SetAttributeValue(attributeName, "Left");
                    break;
                case TextAlignment.Right:
                    SetAttributeValue(attributeName, "Right");
                    break;
                case TextAlignment.Center:
                    SetAttributeValue(attributeName, "Center");
                    break;
                case TextAlignment.Justify:
                    SetAttributeValue(attributeName, "Justify");
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(textAlignment), textAlignment, null);
            }
        }

        private void SetHorizontalAlignmentAttribute(string attributeName, HorizontalAlignment horizontalAlignment)
        {
            switch (horizontalAlignment)
            {
                case HorizontalAlignment.Left:
                    SetAttributeValue(attributeName, "Left");
                    break;
                case HorizontalAlignment.Center:
                    SetAttributeValue(attributeName, "Center");
                    break;
                case HorizontalAlignment.Right:
                    SetAttributeValue(attributeName, "Right");
                    break;
                case HorizontalAlignment.Stretch:
                    SetAttributeValue(attributeName, "Left");
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(horizontalAlignment), horizontalAlignment, null);
            }
        }

        private void SetVerticalAlignmentAttribute(string attributeName, VerticalAlignment verticalAlignment)
        {
            switch (verticalAlignment)
            {
                case VerticalAlignment.Top:
                    SetAttributeValue(attributeName, "Top");
                    break;
                case VerticalAlignment.Center:
                    SetAttributeValue(attributeName, "Center");
                    break;
                case VerticalAlignment.Bottom:
                    SetAttributeValue(attributeName, "Bottom");
                    break;
                case VerticalAlignment.Stretch:
                    SetAttributeValue(attributeName, "Top");
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(verticalAlignment), verticalAlignment, null);
            }
        }

        private TextWrapping GetWrapAttribute(string attributeName)
        {
            switch (GetStringAttribute(attributeName))
            {
                case "WrapWithOverflow":
                    return TextWrapping.WrapWithOverflow;
                case "NoWrap":
                    return TextWrapping.NoWrap;
                case "Wrap":
                    return TextWrapping.Wrap;
                default:
                    return TextWrapping.NoWrap;
            }
        }

        private void SetWrapValue(string attributeName, TextWrapping textWrapping)
        {
            switch (textWrapping)
            {
                case TextWrapping.WrapWithOverflow:
                    SetAttributeValue(attributeName, "WrapWithOverflow");
                    break;
                case TextWrapping.NoWrap:
                    SetAttributeValue(attributeName, "NoWrap");
                    break;
                case TextWrapping.Wrap:
                    SetAttributeValue(attributeName, "Wrap");
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(textWrapping), textWrapping, null);
            }
        }

        /// <summary>
        /// Missing reads as false; bool.Parse accepts "True" or "false" in any case and throws on
        /// other text.
        /// </summary>
        private bool GetBoolAttribute(string attributeName)
        {
            var value = TextLabelXElement.Attribute(attributeName);
            return value != null && bool.Parse(value.Value);
        }

        private string GetStringAttribute(string attributeName)
        {
            return TextLabelXElement.Attribute(attributeName)?.Value;
        }

        /// <summary>
        /// Returns 0 for both a missing and an unparseable attribute, so callers cannot tell these
        /// from an explicit zero; AllowThousands lets "1,200.5" read as 1200.5.
        /// </summary>
        private double GetDoubleAttribute(string attributeName)
        {
            var attr = TextLabelXElement.Attribute(attributeName);
            if (attr == null)
                return 0;

            // Parsing uses the invariant culture, matching how the XML setters write the value.
            if (!double.TryParse(attr.Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out double result))
                return 0;

            return result;
        }

        /// <summary>
        /// NaN here means "remove the offset" rather than storing the text "NaN".
        /// </summary>
        private void SetOffsetAttributeDouble(string attributeName, double value)
        {
            if (double.IsNaN(value))
            {
                TextLabelXElement.Attribute(attributeName)?.Remove();
            }
            else
            {
                TextLabelXElement.SetAttributeValue(attributeName, value);
            }
        }

        /// <summary>
        /// XElement.SetAttributeValue converts the value to text and removes the attribute when the
        /// value is null, whereas new XAttribute throws ArgumentNullException for null, so null is
        /// accepted only when the attribute already exists.
        /// </summary>
        private void SetAttributeValue<T>(string attrName, T value)
        {
            var attr = TextLabelXElement.Attribute(attrName);
            if (attr != null)
            {
                TextLabelXElement.SetAttributeValue(attrName, value);
            }
            else
            {
                attr = new XAttribute(attrName, value);
                TextLabelXElement.Add(attr);
            }
        }

        private void SetFontAttributeValue(string attrName, FontFamily fontFamily)
        {
            SetAttributeValue(attrName, fontFamily.ToString());
        }

        #endregion
    }

    /// <summary>
    /// Holds labels in the document order of the TextBlock elements they came from.
    /// </summary>
    public class TextLabelList : List<TextLabel>
    {
        #region Constructors

        /// <summary>
        /// Only direct TextBlock children of the root are taken, e.g. two TextBlock children of
        /// &lt;Labels&gt; give two labels; when TryParseXml returns null the list stays empty.
        /// </summary>
        public TextLabelList(string xml)
        {
            var xelement = XpsTools.TryParseXml(xml);
            if (xelement == null)
                return;

            var list = new List<TextLabel>();
            var textBlocks = xelement.Elements("TextBlock");
            foreach (var textBlock in textBlocks)
            {
                if (string.IsNullOrEmpty(textBlock.Value))
                {
                    // An empty string makes a self-closing element serialize with an explicit
                    // closing tag, so the handler receives an open/close pair.
                    textBlock.Value = string.Empty;
                }
                TextLabel textLabel = new TextLabel(textBlock.ToString());
                list.Add(textLabel);
            }
            Clear();
            AddRange(list);
        }

        public TextLabelList(List<TextLabel> list)
        {
            Clear();
            // ToList copies the list but not the labels, so both lists share the same TextLabel
            // objects and their elements.
            AddRange(list.ToList());
        }

        public TextLabelList()
        {
            Clear();
        }

        #endregion

        #region Public methods

        public void ClearOffsetsToLabels()
        {
            foreach (TextLabel textLabel in this)
            {
                textLabel.ClearOffsetsToLabel();
            }
        }

        /// <summary>
        /// Copies position and alignment from this list, the template, onto the labels passed in.
        /// </summary>
        public void SetTextLabelsOffsets(TextLabelList textLabelsToMove)
        {
            // No copy is made; the argument's own elements are changed in place.
            var copiedElements = textLabelsToMove;
            // An empty template leaves the argument untouched.
            if (!this.Any())
                return;

            int index = 0;
            foreach (var xElement in copiedElements.Select(x => x.TextLabelXElement))
            {
                // The same empty-content step as in the XML constructor, so these elements also
                // serialize with a closing tag.
                if (string.IsNullOrEmpty(xElement.Value))
                {
                    xElement.Value = string.Empty;
                }
                // Labels are paired by position, the n-th argument label taking values from the
                // n-th label here; ElementAt throws ArgumentOutOfRangeException once the argument
                // has more labels than this list.
                var textLabelInTemplate = this.Select(x => x.TextLabelXElement).ElementAt(index);
                // Only Canvas.Left and Canvas.Top are copied; Right and Bottom stay as they were,
                // and an attribute that is absent on the template leaves the target's own value.
                var leftAttr = textLabelInTemplate.Attribute("Canvas.Left");
                if (leftAttr != null)
                {
                    xElement.SetAttributeValue("Canvas.Left", leftAttr.Value);
                }
                var topAttr = textLabelInTemplate.Attribute("Canvas.Top");
                if (topAttr != null)
                {
                    xElement.SetAttributeValue("Canvas.Top", topAttr.Value);
                }
                var verticalAlignment = textLabelInTemplate.Attribute("VerticalAlignment");
                if (verticalAlignment != null)
                {
                    xElement.SetAttributeValue("VerticalAlignment", verticalAlignment.Value);
                }
                var horizontalAlignment = textLabelInTemplate.Attribute("HorizontalAlignment");
                if (horizontalAlignment != null)
                {
                    xElement.SetAttributeValue("HorizontalAlignment", horizontalAlignment.Value);
                }
                index++;
            }
        }

        #endregion
    }
}
