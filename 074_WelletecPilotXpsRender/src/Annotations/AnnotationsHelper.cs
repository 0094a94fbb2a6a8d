/*
 * Converts WPF System.Windows.Annotations.Annotation objects, whose data sits in XML cargos named
 * "Meta Data", "Data" and "Text Data", into AnnotationContainer objects, and builds new containers
 * for text notes, markups and red pencil paths. ConvertToContainer first resolves the page number
 * and position through GetObsoleteAnnotationPageNumber and GetObsoleteAnnotationPosition. It then
 * fills kind-specific data from geometry cargos or fixed text range locators and attaches the
 * Base64 XML text. The Meta Data helpers rewrite or read LastModified, ClonedVersionTime and
 * NfileId attributes. ChangeMicrosoftModificationTime copies the stored LastModified value into
 * the annotation's private modification field. All helpers share the XMLNS namespace for qualified
 * names and attribute lookups.
 */
using Welletec.Pilot.ClientCore.ObjectCard;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.Markups;
using Welletec.Pilot.XpsRender.Annotations.Chat;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Annotations;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Xml;
using AnnotationStatus = Welletec.Pilot.XpsRender.Annotations.Chat.AnnotationStatus;
using GeometryKind = Welletec.Pilot.DataClasses.GeometryKind;

namespace Welletec.Pilot.XpsRender.Annotations
{
    public static partial class AnnotationsHelper
    {
        /// <summary>
        /// Kind names are stored in AnnotationContainer.Kind and compared against
        /// Annotation.AnnotationType.Name when older annotations are converted.
        /// </summary>
        public const string TEXT_NOTE_NAME = "TextNote";
        public const string TEXT_STICKY_NOTE_NAME = "TextStickyNote";
        public const string RED_PENCIL_NAME = "RedPencil";
        public const string NFILE_ID_CONST = "NfileId";
        public const string MARK_CONST = "Mark";
        public const string CLONED_VERSION_TIME = "ClonedVersionTime";
        /// <summary>
        /// Cargo names looked up by exact, case-sensitive match; "Data" holds pencil line
        /// properties and position, "Text Data" holds the Base64 note text.
        /// </summary>
        public const string TEXT_DATA_RESOURCE = "Text Data";
        public const string GEOMETRY_DATA_RESOURCE = "Data";
        public const string VISIBILITY = "Visibility";
        public const string VISIBLE = "Visible";
        /// <summary>
        /// Every qualified name and attribute read or written here uses this namespace, so
        /// GetAttribute lookups find only attributes created with it.
        /// </summary>
        public const string XMLNS = "http://schemas.microsoft.com/windows/annotations/2003/11/base";

        /// <summary>
        /// Shared stroke template; it is never handed out directly, only through
        /// DefaultDrawingAttributes.
        /// </summary>
        private static readonly System.Windows.Ink.DrawingAttributes DrawingAttributes = new System.Windows.Ink.DrawingAttributes
        {
            Color = AnnotationCommands.DefaultStrokeColor,
            Width = 2,
            Height = 2,
            IgnorePressure = true,
            IsHighlighter = false,
            StylusTip = StylusTip.Ellipse,
            FitToCurve = true
        };

        /// <summary>
        /// Returns a fresh clone on each access, so callers can change color or width without
        /// touching the shared template.
        /// </summary>
        public static DrawingAttributes DefaultDrawingAttributes => DrawingAttributes.Clone();

        /// <summary>
        /// Single static instance shared by every caller, built from the no-status resource text
        /// with a null second argument.
        /// </summary>
        public static AnnotationStatus EmptyStatus = new AnnotationStatus(Properties.Resources.NoStatus, null);

        /// <summary>
        /// Looks up the non-public instance field of Annotation by name; GetField returns null if
        /// no such field exists, which ChangeMicrosoftModificationTime tolerates.
        /// </summary>
        private static readonly FieldInfo ModifiedField = typeof(Annotation).GetField("_modified",
            BindingFlags.NonPublic | BindingFlags.Instance);

        /// <summary>
        /// Reads only the first anchor and its first locator; indexing throws if the annotation has
        /// no anchors or locators.
        /// </summary>
        internal static Collection<ContentLocator> GetContentLocators(Annotation annotation)
        {
            // A group yields its own live Locators collection; anything else is wrapped as a
            // single item in a new collection, which is null if the cast fails.
            var group = annotation.Anchors[0].ContentLocators[0] as ContentLocatorGroup;
            if (group == null)
            {
                var locator = annotation.Anchors[0].ContentLocators[0] as ContentLocator;
                return new Collection<ContentLocator> { locator };
            }
            return group.Locators;
        }

        /// <summary>
        /// Moves a red pencil shape to a new position and writes the result back into the
        /// container's existing PencilData.
        /// </summary>
        internal static void ChangeRedPencilAnnotation(AnnotationContainer container, Path path, Point position)
        {
            // The clone keeps the transform off the path's own geometry; flattening then bakes the
            // translation into coordinates, so a point at (1,2) with position (10,5) is stored as
            // (11,7).
            var cloneData = path.Data.CloneCurrentValue();
            cloneData.Transform = new TranslateTransform(position.X, position.Y);
            var pencilData = container.ReadData<PencilData>();
            pencilData.SetGeometry(cloneData.GetFlattenedPathGeometry());
            // The stroke must be a SolidColorBrush, otherwise the cast throws
            // InvalidCastException.
            pencilData.SetColor(((SolidColorBrush)path.Stroke).Color);
            container.WriteData(pencilData);
        }

        /// <summary>
        /// Each call gets a new Guid; the position is stored through SetPosition.
        /// </summary>
        public static AnnotationContainer CreateTextAnnotation(int pageNumber, Point position)
        {
            var container = new AnnotationContainer
            {
                AnnotationId = Guid.NewGuid(),
                Kind = TEXT_NOTE_NAME,
                PageNumber = pageNumber
            };
            container.SetPosition(position);
            return container;
        }

        /// <summary>
        /// Builds a markup container whose CompactMarkup page is one-based while the container's
        /// PageNumber keeps the value passed in, so page 0 gives Markup.Page 1.
        /// </summary>
        public static AnnotationContainer CreateMarkupAnnotation(Guid annotationId, int id, Point position,
            MarkupSubtype subtype, int page, int? fillColor = null, int? strokeColor = null,
            int? strokeThickness = null, byte? flags = null)
        {
            var container = new AnnotationContainer
            {
                AnnotationId = annotationId,
                Kind = "Markup",
                PageNumber = page,
                Markup = new CompactMarkup
                {
                    Id = id,
                    Subtype = subtype,
                    Page = page + 1,
                    BackgroundRgb = fillColor,
                    ColorRgb = strokeColor,
                    StrokeWidth = strokeThickness,
                    Flags = flags
                }
            };
            // Markups anchored to a single point get a fixed 24 by 24 size; other subtypes keep
            // unset width and height.
            if (container.Markup.Subtype.IsMarkupForPoint())
            {
                container.Markup.W = 24;
                container.Markup.H = 24;
            }

            // Only strike-out, underline and highlight get a text decoration kind; other subtypes
            // keep the default.
            switch (container.Markup.Subtype)
            {
                case MarkupSubtype.StrikeOut:
                    container.Markup.TextDecorationKind = MarkupTextDecorationKind.StrikeOut;
                    break;
                case MarkupSubtype.Underline:
                    container.Markup.TextDecorationKind = MarkupTextDecorationKind.Underline;
                    break;
                case MarkupSubtype.Highlight:
                    container.Markup.TextDecorationKind = MarkupTextDecorationKind.Highlight;
                    break;
            }

            container.SetPosition(position);
            return container;
        }

        /// <summary>
        /// Finds the page number by annotation type name; other type names throw ArgumentException.
        /// </summary>
        public static int GetObsoleteAnnotationPageNumber(Annotation annotation)
        {
            var annotationLocatorType = annotation.AnnotationType.Name;
            switch (annotationLocatorType)
            {
                case TEXT_STICKY_NOTE_NAME:
                    var locators = GetContentLocators(annotation);
                    if (locators != null)
                    {
                        // The page comes from the first value of the first part of the first
                        // locator; SetFixedTextRange puts the PageNumber part first, so Value "2"
                        // gives page 2.
                        return Convert.ToInt32(locators.FirstOrDefault().Parts[0].NameValuePairs.Values.ToList()[0]);
                    }
                    break;
                case RED_PENCIL_NAME:
                case TEXT_NOTE_NAME:
                    // Red pencil and text notes keep the page as a PageNumber attribute on the
                    // first element of the first cargo.
                    return int.Parse(annotation.Cargos[0].Contents[0].Attributes["PageNumber", XMLNS].Value);
                default:
                    throw new ArgumentException("Тип аннотаций не поддерживается: " + annotation.AnnotationType.Name);
            }
            throw new ArgumentException("Невозможно определить номер страницы аннотации: " + annotation.AnnotationType.Name);
        }

        /// <summary>
        /// The container position is the top-left corner of the path's geometry bounds; bounds
        /// starting at (40,60) give position (40,60).
        /// </summary>
        public static AnnotationContainer CreateRedPencilAnnotation(DocumentPageView page, AddedPathEventArgs addedPathEventArgs)
        {
            var pathBoundsPosition = new Point(addedPathEventArgs.Path.Data.Bounds.Left, addedPathEventArgs.Path.Data.Bounds.Top);
            return CreateRedPencilAnnotation(page.PageNumber, addedPathEventArgs.Path, pathBoundsPosition, addedPathEventArgs.GeometryKind);
        }

        /// <summary>
        /// Page number and position are resolved before the switch, so a type that
        /// GetObsoleteAnnotationPageNumber rejects throws there.
        /// </summary>
        public static AnnotationContainerWithAttributes ConvertToContainer(this Annotation annotation, int typeId, string mark)
        {
            var annotationContainer = new AnnotationContainer();
            annotationContainer.AnnotationId = annotation.Id;
            annotationContainer.PageNumber = GetObsoleteAnnotationPageNumber(annotation);
            annotationContainer.SetPosition(annotation.GetObsoleteAnnotationPosition());

            var type = annotation.AnnotationType.Name;
            switch (type)
            {
                case RED_PENCIL_NAME:
                    annotationContainer.Kind = RED_PENCIL_NAME;
                    var data = new PencilData();
                    // Only the first geometry from the annotation is stored, even when the second
                    // cargo holds several.
                    var path = annotation.GetGeometryFromObsoleteAnnotaion()[0];
                    data.SetGeometry(path.Data);
                    data.SetColor(((SolidColorBrush)path.Stroke).Color);

                    // SingleOrDefault throws if more than one "Data" cargo exists.
                    var someResource = annotation.Cargos.SingleOrDefault(c => c.Name.Equals(GEOMETRY_DATA_RESOURCE));
                    if (someResource != null)
                    {
                        var xmlElement = someResource.Contents.FirstOrDefault();
                        if (xmlElement != null)
                        {
                            // A missing or unparseable attribute leaves IsStraightLine false and
                            // GeometryKind at its default value.
                            Boolean.TryParse(xmlElement.GetAttribute("IsStraightLine", XMLNS), out var result);
                            data.IsStraightLine = result;
                            Enum.TryParse(xmlElement.GetAttribute("GeometryKind", XMLNS), out GeometryKind kind);
                            data.GeometryKind = kind;
                        }
                    }
                    annotationContainer.WriteData(data);
                    break;
                case TEXT_NOTE_NAME:
                    annotationContainer.Kind = TEXT_NOTE_NAME;
                    break;
                case TEXT_STICKY_NOTE_NAME:
                    annotationContainer.Kind = TEXT_STICKY_NOTE_NAME;
                    var stickyNoteData = new TextStickyNoteData();
                    stickyNoteData.SetFixedTextRange(GetFixedTextRange(annotation));
                    annotationContainer.WriteData(stickyNoteData);
                    break;
                default:
                    return null;
            }

            // The text attribute map and the single container are wrapped with the annotation id;
            // typeId and mark pass through unchanged.
            return new AnnotationContainerWithAttributes(annotation.Id, typeId, mark, GetAttributesWithText(annotation), new[] { annotationContainer });
        }

        /// <summary>
        /// Always returns a map with a "text" entry, holding an empty string when the annotation
        /// has no text.
        /// </summary>
        private static IReadOnlyDictionary<string, ObjectCardAttributeValue> GetAttributesWithText(
            Annotation annotation)
        {
            var attributes = new Dictionary<string, ObjectCardAttributeValue>();
            var annotationText = GetAnnotationText(annotation);

            if (!string.IsNullOrEmpty(annotationText))
            {
                // Text is Base64-encoded UTF-8 XML, and InnerText joins all text nodes, so
                // "<p>Hi</p>" becomes "Hi"; invalid Base64 or XML throws.
                var textString = Encoding.UTF8.GetString(Convert.FromBase64String(annotationText));
                var doc = new XmlDocument();
                // A null resolver stops the loader from fetching external entities or DTDs while
                // parsing the stored text.
                doc.XmlResolver = null;
                doc.LoadXml(textString);

                var attributeValue =
                    new ObjectCardAttributeValue(doc.InnerText, false, new List<Guid>());
                attributes["text"] = attributeValue;
            }
            else
            {
                attributes["text"] = new ObjectCardAttributeValue(string.Empty, false, new List<Guid>());
            }

            return attributes;
        }

        /// <summary>
        /// Returns the inner text of the first element of the first "Text Data" cargo, or an empty
        /// string when there is none.
        /// </summary>
        private static string GetAnnotationText(Annotation annotation)
        {
            var textDataResource =
                annotation.Cargos.FirstOrDefault(c => c.Name.Equals(TEXT_DATA_RESOURCE));
            if (textDataResource != null)
            {
                return textDataResource.Contents[0].InnerText;
            }

            return string.Empty;
        }

        /// <summary>
        /// Rebuilds red pencil paths; the first cargo's first element supplies the Left and Top
        /// offset, and the second cargo holds one path markup string per element.
        /// </summary>
        public static List<Path> GetGeometryFromObsoleteAnnotaion(this Annotation annotation)
        {
            var geometries = new GeometryCollection();
            var header = annotation.Cargos[0].Contents[0];
            XmlElement lineProperties = null;

            var someResource =
                annotation.Cargos.FirstOrDefault(c => c.Name.Equals(GEOMETRY_DATA_RESOURCE));

            if (someResource != null)
            {
                lineProperties = someResource.Contents.FirstOrDefault();
            }

            // Offsets are parsed with the invariant culture, so "12.5" reads as 12.5 on any
            // machine.
            var left = Convert.ToDouble(header.Attributes["Left", XMLNS].Value, CultureInfo.InvariantCulture);
            var top = Convert.ToDouble(header.Attributes["Top", XMLNS].Value, CultureInfo.InvariantCulture);

            foreach (XmlElement item in annotation.Cargos[1].Contents)
            {
                var itemString = item.InnerText;
                // A string containing ';' is read as comma-decimal data, so "M 1,5;2 L 3;4"
                // becomes "M 1.5,2 L 3,4" before parsing.
                if (itemString.Contains(";"))
                {
                    itemString = itemString.Replace(",", ".").Replace(";", ",");
                }
                var data = Geometry.Parse(itemString).CloneCurrentValue();
                // Shapes whose bounds start at or near the origin are taken as relative and
                // shifted by the header offset; flattening then fixes the shift into the
                // coordinates.
                if (data.Bounds.Top < 0.01 || data.Bounds.Left < 0.01)
                {
                    data.Transform = new TranslateTransform(left, top);
                }
                geometries.Add(data.GetFlattenedPathGeometry());
            }

            var geometryGroup = new GeometryGroup();
            var paths = new List<Path>();
            foreach (var geometry in geometries)
            {
                // Each path gets the Color attribute from the "Data" cargo when present, else red;
                // any string ColorConverter accepts, such as "#FF0000FF", works.
                var setColor = Colors.Red;
                if (lineProperties != null)
                {
                    var color = lineProperties.GetAttribute("Color", XMLNS);
                    if (!string.IsNullOrEmpty(color))
                    {
                        setColor = (Color)ColorConverter.ConvertFromString(color);
                    }
                }
                paths.Add(new Path { Data = geometry, Stroke = new SolidColorBrush(setColor) });
                geometryGroup.Children.Add(geometry);
            }

            return paths;
        }

        /// <summary>
        /// Prefers Left/Top from the "Data" cargo; if that cargo exists but is empty, it returns
        /// (0,0) without consulting "Meta Data".
        /// </summary>
        public static Point GetObsoleteAnnotationPosition(this Annotation annotation)
        {
            var someResource = annotation.Cargos.SingleOrDefault(c => c.Name.Equals("Meta Data"));
            var x = 0.0;
            var y = 0.0;

            var updateTimeResource = annotation.Cargos.SingleOrDefault(c => c.Name.Equals(GEOMETRY_DATA_RESOURCE));
            if (updateTimeResource != null)
            {
                var xmlElement = updateTimeResource.Contents.FirstOrDefault();
                if (xmlElement != null)
                {
                    // A failed TryParse sets its out value to zero, so a missing coordinate reads
                    // as 0.
                    double.TryParse(xmlElement.GetAttribute("Left", XMLNS), NumberStyles.Any, CultureInfo.InvariantCulture, out x);
                    double.TryParse(xmlElement.GetAttribute("Top", XMLNS), NumberStyles.Any, CultureInfo.InvariantCulture, out y);
                    return new Point(x, y);
                }
                return new Point(x, y);
            }
            if (someResource != null)
            {
                // Single throws unless there is exactly one anb:MetaData element in the namespace.
                var updateTime = someResource.Contents.Single(c => c.Name.Equals("anb:MetaData") && c.NamespaceURI.Equals(XMLNS));
                double.TryParse(updateTime.GetAttribute("Left", XMLNS), NumberStyles.Any, CultureInfo.InvariantCulture, out x);
                double.TryParse(updateTime.GetAttribute("Top", XMLNS), NumberStyles.Any, CultureInfo.InvariantCulture, out y);
                return new Point(x, y);
            }
            return new Point(x, y);
        }

        /// <summary>
        /// Builds the same sticky note container as ConvertToContainer's sticky branch, but without
        /// setting a position or text attributes.
        /// </summary>
        public static AnnotationContainer CreateTextStickyNoteAnnotation(Annotation source)
        {
            var container = new AnnotationContainer
            {
                AnnotationId = source.Id,
                PageNumber = GetObsoleteAnnotationPageNumber(source),
                Kind = TEXT_STICKY_NOTE_NAME
            };
            var stickyNoteData = new TextStickyNoteData();
            stickyNoteData.SetFixedTextRange(GetFixedTextRange(source));
            container.WriteData(stickyNoteData);
            return container;
        }

        /// <summary>
        /// IsStraightLine is derived from the kind: true only for GeometryKind.Line.
        /// </summary>
        private static AnnotationContainer CreateRedPencilAnnotation(int pageNumber, Path path, Point position, GeometryKind geometryKind)
        {
            var container = new AnnotationContainer
            {
                AnnotationId = Guid.NewGuid(),
                Kind = RED_PENCIL_NAME,
            };
            container.SetPosition(position);
            container.PageNumber = pageNumber;

            var pencilData = new PencilData();
            pencilData.SetGeometry(path.Data);
            pencilData.SetColor(((SolidColorBrush)path.Stroke).Color);
            pencilData.IsStraightLine = geometryKind == GeometryKind.Line;
            pencilData.GeometryKind = geometryKind;
            container.WriteData(pencilData);
            return container;
        }

        /// <summary>
        /// Rebuilds the anb:MetaData element in a fresh XmlDocument, copying each attribute and
        /// adding LastModified, then puts the new resource first in Cargos.
        /// </summary>
        public static void SaveLastChangeTime(this Annotation annotation)
        {
            // Single throws when there is no "Meta Data" cargo or more than one.
            var someResource = annotation.Cargos.Single(c => c.Name.Equals("Meta Data"));
            if (someResource != null)
            {
                var attributes = someResource.Contents.Single(c => c.Name.Equals("anb:MetaData") && c.NamespaceURI.Equals(XMLNS)).Attributes;
                var doc = new XmlDocument();
                var newResource = new AnnotationResource("Meta Data");
                var newData = doc.CreateElement("anb:MetaData", XMLNS);
                for (var i = 0; i < attributes.Count; i++)
                {
                    newData.SetAttribute(attributes.Item(i).LocalName, attributes.Item(i).NamespaceURI, attributes.Item(i).Value);
                }
                // Written with the invariant culture so GetModifyDateFromAnnotation can parse it
                // back with the same culture.
                newData.SetAttribute("LastModified", XMLNS, DateTime.Now.ToString(CultureInfo.InvariantCulture));
                newResource.Contents.Add(newData);
                annotation.Cargos.Remove(someResource);
                // After this call Cargos[0] is the Meta Data resource, which changes what code
                // indexing Cargos[0] reads.
                annotation.Cargos.Insert(0, newResource);
            }
        }

        /// <summary>
        /// Returns the stored LastModified time, falling back to CreationTime when it is missing or
        /// cannot be parsed.
        /// </summary>
        public static DateTime GetModifyDateFromAnnotation(this Annotation annotation)
        {
            DateTime time = DateTime.Now;
            var someResource = annotation.Cargos.Single(c => c.Name.Equals("Meta Data"));
            if (someResource != null)
            {
                var updateTime = someResource.Contents.Single(c => c.Name.Equals("anb:MetaData") && c.NamespaceURI.Equals(XMLNS))
                    .GetAttribute("LastModified", XMLNS);
                if (!DateTime.TryParse(updateTime, CultureInfo.InvariantCulture, DateTimeStyles.None, out time))
                {
                    return annotation.CreationTime;
                }
            }
            return time;
        }

        /// <summary>
        /// Pushes the stored modification time into the annotation's private field; when the field
        /// was not found, the null-conditional call does nothing.
        /// </summary>
        public static void ChangeMicrosoftModificationTime(this Annotation annotation)
        {
            ModifiedField?.SetValue(annotation, annotation.GetModifyDateFromAnnotation());
        }

        /// <summary>
        /// The name joins the chat message prefix, the annotation id and the message id with
        /// underscores.
        /// </summary>
        public static string GetAnnotationMessageFileName(DAnnotationMessage annotationMessage)
        {
            return
                $"{XpsConstantsProvider.GetAnnotationChatMessage()}_{annotationMessage.AnnotationId}_{annotationMessage.Id}";
        }

        /// <summary>
        /// Sets NfileId to an empty string in place instead of removing the attribute.
        /// </summary>
        public static void RemoveNfileId(this Annotation annotation)
        {
            var someResource = annotation.Cargos.Single(c => c.Name.Equals("Meta Data"));
            if (someResource != null)
            {
                var metaData = someResource.Contents.Single(c =>
                    c.Name.Equals("anb:MetaData") && c.NamespaceURI.Equals(XMLNS));
                metaData.SetAttribute(NFILE_ID_CONST, XMLNS, "");
            }
        }

        /// <summary>
        /// Collects the Segment0 value from the FixedTextRange part of each locator; locators
        /// without that part, and empty segments, are skipped.
        /// </summary>
        public static List<string> GetFixedTextRange(this Annotation annotation)
        {
            List<string> annotationsRanges = new List<string>();
            var locators = GetContentLocators(annotation);
            foreach (var locator in locators)
            {
                var fixedTextRange = locator.Parts.FirstOrDefault(p => p.PartType.Name.Equals("FixedTextRange"));
                if (fixedTextRange != null)
                {
                    var segment0 = fixedTextRange.NameValuePairs["Segment0"];
                    if (!string.IsNullOrEmpty(segment0))
                    {
                        annotationsRanges.Add(segment0);
                    }
                }
            }

            return annotationsRanges;
        }
        
        /// <summary>
        /// Creates a sticky note annotation whose creation and modification times are both now,
        /// with one cargo named by a new Guid.
        /// </summary>
        public static Annotation CreateObsolateTextStickyNote(Guid annotationId, Dictionary<int, string> fixedTextRange)
        {
            var annotation = new Annotation(new XmlQualifiedName(TEXT_STICKY_NOTE_NAME, XMLNS), annotationId, DateTime.Now, DateTime.Now)
            {
                Cargos = { new AnnotationResource(Guid.NewGuid()) }
            };

            annotation.SetFixedTextRange(fixedTextRange);

            return annotation;
        }

        /// <summary>
        /// Adds a new anchor, then puts one locator per dictionary entry into Anchors[0], which is
        /// that new anchor when the annotation had none.
        /// </summary>
        public static void SetFixedTextRange(this Annotation annotation, Dictionary<int, string> fixedTextRange)
        {
            annotation.Anchors.Add(new AnnotationResource(Guid.NewGuid()));

            foreach (var pair in fixedTextRange)
            {
                var locator = new ContentLocator();
                annotation.Anchors[0].ContentLocators.Add(locator);
                var fixedTextRangeLocator =
                    new ContentLocatorPart(new XmlQualifiedName("FixedTextRange", XMLNS));
                var pageContentLocator = new ContentLocatorPart(new XmlQualifiedName("PageNumber", XMLNS));
                // The PageNumber part goes first because GetObsoleteAnnotationPageNumber reads the
                // first part; for the entry {2: "10,20,30,40"}, Value is "2" and Segment0 is
                // "10,20,30,40".
                locator.Parts.Add(pageContentLocator);
                locator.Parts.Add(fixedTextRangeLocator);

                if (fixedTextRangeLocator != null)
                {
                    fixedTextRangeLocator.NameValuePairs["Count"] = "1";
                    fixedTextRangeLocator.NameValuePairs["Segment0"] = pair.Value;
                }

                if (pageContentLocator != null)
                {
                    pageContentLocator.NameValuePairs["Value"] = pair.Key.ToString();
                }
            }
        }

        /// <summary>
        /// Copies the first two comma-separated values of Segment0 into Left and Top on the first
        /// cargo element, together with the user mark.
        /// </summary>
        public static void AdaptTextStickyNoteForSelection(this Annotation annotation, string userMark)
        {
            var locator = GetContentLocators(annotation).FirstOrDefault();
            if (locator != null)
            {
                var fixedTextRange = locator.Parts.FirstOrDefault(p => p.PartType.Name.Equals("FixedTextRange"));
                if (fixedTextRange != null)
                {
                    // "10,20,30,40" gives Left "10" and Top "20"; a segment with fewer than two
                    // values makes the indexing throw.
                    var range = fixedTextRange.NameValuePairs["Segment0"]
                        .Split(new[] {','});
                    if (annotation.Cargos.Count > 0)
                    {
                        annotation.Cargos[0].Contents[0].SetAttribute("Left", XMLNS, range[0]);
                        annotation.Cargos[0].Contents[0].SetAttribute("Top", XMLNS, range[1]);
                        annotation.Cargos[0].Contents[0].SetAttribute(MARK_CONST, XMLNS, userMark);
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same rebuild-and-reinsert pattern as SaveLastChangeTime, adding
        /// ClonedVersionTime in the invariant format instead of LastModified.
        /// </summary>
        public static void SetClonedVersionTime(this Annotation annotation, DateTime versionTime)
        {
            var someResource = annotation.Cargos.Single(c => c.Name.Equals("Meta Data"));
            if (someResource != null)
            {
                var attributes = someResource.Contents.Single(c => c.Name.Equals("anb:MetaData") && c.NamespaceURI.Equals(XMLNS)).Attributes;
                var doc = new XmlDocument();
                var newResource = new AnnotationResource("Meta Data");
                var newData = doc.CreateElement("anb:MetaData", XMLNS);
                for (var i = 0; i < attributes.Count; i++)
                {
                    newData.SetAttribute(attributes.Item(i).LocalName, attributes.Item(i).NamespaceURI, attributes.Item(i).Value);
                }
                newData.SetAttribute(CLONED_VERSION_TIME, XMLNS, versionTime.ToString(CultureInfo.InvariantCulture));
                newResource.Contents.Add(newData);
                annotation.Cargos.Remove(someResource);
                annotation.Cargos.Insert(0, newResource);
            }
        }

        /// <summary>
        /// Returns null when no "Meta Data" cargo exists or when the ClonedVersionTime attribute is
        /// absent, in which case GetAttribute returns an empty string, or cannot be parsed.
        /// </summary>
        public static DateTime? GetClonedVersionTimeFromAnnotation(this Annotation annotation)
        {
            var someResource = annotation.Cargos.SingleOrDefault(c => c.Name.Equals("Meta Data"));
            if (someResource != null)
            {
                var updateTime = someResource.Contents.Single(c => c.Name.Equals("anb:MetaData") && c.NamespaceURI.Equals(XMLNS))
                    .GetAttribute(CLONED_VERSION_TIME, XMLNS);
                if (DateTime.TryParse(updateTime, CultureInfo.InvariantCulture, DateTimeStyles.None, out var time))
                {
                    return time;
                }
            }
            return null;
        }
    }
}
