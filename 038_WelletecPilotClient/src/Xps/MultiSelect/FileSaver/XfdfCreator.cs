/*
 * Converts repository annotation objects into one XFDF string for a PDF file.
 * CreateFromAnnotations opens the PDF through a TilesManager to learn each page's size, rotation
 * and text geometry. For each annotation it tries the serialized markup list first, then the
 * legacy annotation container, and as a last resort writes a zero-size comment note. The
 * ConvertXxx and BuildRectXxx helpers convert every coordinate from page space (top-left or
 * bottom-left origin, DPI or S-text units) into PDF space, taking page rotation into account. The
 * annotation's review state and its text messages are then added as status entries and as replies
 * to the first name written.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Annotations;
using Welletec.Pilot.Common.Annotations.Xfdf;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.XpsRender.TileRender;
using TilesManager = Welletec.Pilot.XpsRender.TileRender.TilesManager;
using AnnotationContainer = Welletec.Pilot.DataClasses.AnnotationContainer;
using ColorConverter = System.Windows.Media.ColorConverter;
using IObject = Welletec.Pilot.ProjectionsRepository.IObject;
using Point = System.Windows.Point;
using Quad2D = Welletec.Pilot.DataClasses.Quad2D;
using Markup = Welletec.Pilot.DataClasses.Markups.Markup;
using MarkupPoint = Welletec.Pilot.DataClasses.Markups.MarkupPoint;
using MarkupRect = Welletec.Pilot.DataClasses.Markups.MarkupRect;
using MarkupSerializer = Welletec.Pilot.Common.Annotations.MarkupSerializer;
using MarkupVersion = Welletec.Pilot.DataClasses.Markups.MarkupVersion;
using MarkupTextDecorationKind = Welletec.Pilot.DataClasses.Markups.MarkupTextDecorationKind;
using TextMarkup = Welletec.Pilot.DataClasses.Markups.TextMarkup;
using TextDecorationMarkup = Welletec.Pilot.DataClasses.Markups.TextDecorationMarkup;
using InkMarkup = Welletec.Pilot.DataClasses.Markups.InkMarkup;
using FreeTextMarkup = Welletec.Pilot.DataClasses.Markups.FreeTextMarkup;
using RectangleMarkup = Welletec.Pilot.DataClasses.Markups.RectangleMarkup;
using EllipseMarkup = Welletec.Pilot.DataClasses.Markups.EllipseMarkup;
using LineMarkup = Welletec.Pilot.DataClasses.Markups.LineMarkup;
using PolylineMarkup = Welletec.Pilot.DataClasses.Markups.PolylineMarkup;
using PolygonMarkup = Welletec.Pilot.DataClasses.Markups.PolygonMarkup;
using Welletec.Pilot.XpsRender.Annotations;
using Welletec.Pilot.XpsRender.Annotations.MarkupGeometryConverters;
using Standard;
using static Welletec.Pilot.Core.ImmutableExtensions;

namespace Welletec.Pilot.Client.Xps.MultiSelect.FileSaver
{
    /// <summary>
    /// Holds no state. Each call builds its own XfdfBuilder and TilesManager, so calls share
    /// nothing but the constants below.
    /// </summary>
    internal static class XfdfCreator
    {
        private const string TEXT_NOTE_COLOR = "#FFD100";      // Жёлтый для заметок
        private const string HIGHLIGHT_COLOR = "#FFD100";       // Жёлтый для маркера
        private const float HIGHLIGHT_OPACITY = 0.4f;           // Полупрозрачность маркера
        /// <summary>
        /// Side of a sticker note. It sizes legacy note rectangles and is the fallback width or
        /// height of a text markup whose bounds have zero size.
        /// </summary>
        private const int STICKER_SIZE = 24;                    // 24 пикселя
        private const int FIRST_PAGE = 0;                       // Индекс первой страницы

        /// <summary>
        /// Builds an XFDF document for the PDF file from the given annotations and their messages.
        /// </summary>
        public static async System.Threading.Tasks.Task<string> CreateFromAnnotations(string pdfFilePath, IEnumerable<IObject> annotations,
            IContextWrapper context, IContextThreadDispatcher dispatcher)
        {
            // The metadata dictionaries are built once per call and used by TryGetAnnotationState
            // for every annotation. ToDictionary throws if two types or two states share an Id.
            var pilotCore = context.GetRepository();
            var metadata = pilotCore.GetMetadata();
            var types = metadata.Types.ToDictionary(x => x.Id);
            var states = metadata.UserStates.ToDictionary(x => x.Id);

            // The stream and the tiles manager stay open until Build returns, because page sizes,
            // rotations and S-text selection quads are read from them while annotations are
            // written.
            using (var pdfStream = File.OpenRead(pdfFilePath))
            using (var tilesManager = new TilesManager(pdfStream, default(DocumentKind), null, true, false, null, false))
            {
                // The builder collects every annotation, status and reply. Only the file name is
                // recorded, not the full path.
                var writer = new XfdfBuilder().SetFile(Path.GetFileName(pdfFilePath));

                foreach (var annotation in annotations)
                {
                    var annotationName = annotation.Id.ToString();
                    // The state is looked up once so the same value can be attached to every
                    // annotation this object produces.
                    var annotationState = TryGetAnnotationState(annotation, types, states);
                    // Whether the text attribute exists, not only whether it is empty, decides
                    // several legacy branches. When it exists, its value is cast to string.
                    var hasAnnotationText = annotation.Attributes.TryGetValue("text", out var textValue);
                    var annotationText = hasAnnotationText ? (string)textValue :  null;
                    // Holds the name and 0-based page of each primary annotation written for this
                    // object. It stays null when neither format is found.
                    IReadOnlyList<(string Name, int Page)> writtenAnnotations = null;

                    // The serialized markup format wins. The legacy container is read only when
                    // the markups are missing, empty or fail to deserialize.
                    if (TryGetMarkupsFromAnnotation(annotation, out var markups))
                    {
                        writtenAnnotations = WriteMarkups(writer, tilesManager, markups, annotation,
                            annotationName, annotationText);
                    }
                    else if (TryGetContainerFromAnnotation(annotation, out var container))
                    {
                        await WriteObsoleteAnnotationAsync(writer, tilesManager, container, annotation,
                            annotationName, hasAnnotationText, annotationText);
                        // The legacy path reports a single name on the container's page. When it
                        // has no geometry, for example a TextNote without text, it writes a
                        // zero-size note there instead.
                        writtenAnnotations = new[] { (annotationName, container.PageNumber) };
                    }

                    // Covers objects with no readable geometry and markup lists where WriteMarkup
                    // rejected every entry. This way each object that reaches this point still
                    // gets one named annotation to hang the status and replies on.
                    if (writtenAnnotations == null || !writtenAnnotations.Any())
                    {
                        WriteAnnotationWithoutMarkups(writer, annotation, annotationName, annotationText);
                        writtenAnnotations = new[] { (annotationName, FIRST_PAGE) };
                    }

                    if (!string.IsNullOrEmpty(annotationState))
                    {
                        // One status entry is added per written page group, so a markup set that
                        // spans two pages shows its state on both.
                        foreach (var written in writtenAnnotations)
                        {
                            writer.AddStatus(written.Name, annotationState, written.Page).Add();
                        }
                    }

                    // Replies go on the page of the first written entry. The name of that entry is
                    // annotationName in all three branches, which is why InReplyTo below uses
                    // annotationName.
                    var pageNumber = writtenAnnotations[0].Page;
                    // A loader is created per annotation. Messages are awaited one object at a
                    // time, in the order the annotations are enumerated.
                    var messageLoader = new ImportMessageLoader(context, dispatcher);
                    var messages = await messageLoader.LoadAsync(annotation.Id);
                    // Messages are sorted oldest first so the replies appear in conversation
                    // order. Messages without text are skipped.
                    foreach (var message in messages.OrderBy(x => x.LocalDate))
                    {
                        if (!message.IsMessageWithText())
                            continue;

                        var messageData = message.GetMessageData<DTextMessageData>();
                        // The person is looked up by creator id for each message; no cache is
                        // kept.
                        var userName = pilotCore.GetPerson(message.CreatorId).ActualName();

                        // Each reply is a zero-size Comment note, named by the message id and
                        // dated by the message's local time.
                        writer.AddTextAnnotation()
                            .WithDate(message.LocalDate.ToLocalTime())
                            .InReplyTo(annotationName)
                            .WithName(message.Id.ToString())
                            .WithIcon("Comment")
                            .WithPage(pageNumber)
                            .WithRect(0, 0, 0, 0)
                            .WithTitle(userName)
                            .WithContent(messageData.Text)
                            .Add();
                    }
                }

                // Build runs before the using blocks dispose of the PDF stream and the tiles
                // manager.
                return writer.Build();
            }
        }

        /// <summary>
        /// Writes a yellow Comment note with a zero-size rect on the given page, used whenever no
        /// geometry could be produced. Null text is written as an empty string.
        /// </summary>
        private static void WriteAnnotationWithoutMarkups(XfdfBuilder writer, IObject annotation,
            string annotationName, string annotationText, int page = FIRST_PAGE)
        {
            writer.AddTextAnnotation()
                .WithColor("#FFD100")
                .WithDate(annotation.Created.ToLocalTime())
                .WithFlags("print", "nozoom", "norotate")
                .WithName(annotationName)
                .WithIcon("Comment")
                .WithPage(page)
                .WithRect(0, 0, 0, 0)
                .WithTitle(annotation.Creator.ActualName())
                .WithContent(annotationText ?? string.Empty)
                .Add();
        }

        /// <summary>
        /// Reads the newer markup format from the markups byte attribute and keeps only the latest
        /// version's list. Any exception from deserialization is swallowed and reported as false,
        /// so the caller can try the legacy container.
        /// </summary>
        private static bool TryGetMarkupsFromAnnotation(IObject annotation, out IReadOnlyList<Markup> markups)
        {
            // Set first, so every false return leaves an empty list rather than null.
            markups = Array.Empty<Markup>();
            if (!annotation.Attributes.TryGetValue("markups", out var markupsValue))
                return false;

            var markupBytes = markupsValue.ArrayByteValue;
            if (markupBytes == null || markupBytes.Length == 0)
                return false;

            try
            {
                // GetLatestVersion picks a single version; earlier versions of the markup are
                // ignored.
                var markupVersion = MarkupSerializer.Deserialize(markupBytes)?.GetLatestVersion();
                if (markupVersion == null || !markupVersion.Markups.Any())
                    return false;

                markups = markupVersion.Markups;
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Groups the markups by 0-based page and writes each one. It returns the first
        /// successfully written markup of each page as that page's primary entry. The first primary
        /// overall is named annotationName; every other markup is named annotationName_N, with a
        /// counter shared across pages. Example with markups on pages 1, 1, 2: page 0 writes id and
        /// id_1 (a group reply to id), page 1 writes id_2 as its primary, and the result is
        /// [(id,0),(id_2,1)].
        /// </summary>
        private static IReadOnlyList<(string Name, int Page)> WriteMarkups(XfdfBuilder writer,
            ITilesManager tilesManager,
            IReadOnlyList<Markup> markups,
            IObject annotation,
            string annotationName,
            string annotationText)
        {
            var created = annotation.Created.ToLocalTime();
            var title = annotation.Creator.ActualName();
            var writtenPages = new List<(string Name, int Page)>();
            // The counter is incremented before a write is attempted, so a rejected non-primary
            // markup leaves a gap in the numbering.
            int duplicateIndex = 0;

            // GroupBy keeps the first-seen order of pages and of markups within each page. The
            // primary on a page is therefore the first markup, in list order, that writes
            // successfully.
            foreach (var pageGroup in markups.GroupBy(ToPageNumber))
            {
                // Page size and rotation are fetched once per page group and shared by all of its
                // markups.
                var (pageWidth, pageHeight) = tilesManager.GetPageSize(pageGroup.Key);
                var page = new PageInfo(pageWidth, pageHeight, tilesManager.GetPdfPageRotationAngle(pageGroup.Key));
                // Name of the first markup written on this page; later markups on the page reply
                // to it.
                string primaryName = null;

                foreach (var markup in pageGroup)
                {
                    // A markup counts as primary until one on this page has been written. If the
                    // first attempt is rejected, the next markup tries again as primary.
                    var isPrimary = primaryName == null;
                    // Only the very first primary overall gets the bare annotation name. While no
                    // primary has been written, a rejected first markup does not use up a suffix.
                    var name = isPrimary && !writtenPages.Any()
                        ? annotationName
                        : $"{annotationName}_{++duplicateIndex}";
                    // For contents, a FreeText markup uses its own non-empty text. Otherwise only
                    // the primary carries the object's text and the secondary markups carry none.
                    var markupInfo = new MarkupInfo(
                        name,
                        primaryName,
                        pageGroup.Key,
                        created,
                        title,
                        markup is FreeTextMarkup markupFreeText && !string.IsNullOrEmpty(markupFreeText.Text)
                            ? markupFreeText.Text
                            : isPrimary ? annotationText : null);

                    // A rejected markup is neither recorded nor made primary. Later markups on the
                    // page then reply to whichever markup becomes primary.
                    if (!WriteMarkup(writer, markup, markupInfo, page))
                        continue;

                    if (isPrimary)
                    {
                        primaryName = name;
                        writtenPages.Add((name, pageGroup.Key));
                    }
                }
            }

            return writtenPages;
        }

        /// <summary>
        /// Writes one markup as the matching XFDF annotation. It returns false when the markup has
        /// nothing drawable or its type is not handled, which lets WriteMarkups skip it. Text
        /// notes, text decorations, ink and free text are written directly; rectangles, ellipses,
        /// lines, polylines and polygons are converted to ink.
        /// </summary>
        private static bool WriteMarkup(XfdfBuilder writer, Markup markup, MarkupInfo info, PageInfo page)
        {
            switch (markup)
            {
                case TextMarkup textMarkup:
                {
                    var bounds = textMarkup.Bounds;
                    const float StickerHitSide = STICKER_SIZE;
                    // A width or height of zero or near zero falls back to STICKER_SIZE, so a
                    // point-like note still gets a visible 24-unit rect. Negative sizes are taken
                    // by absolute value.
                    var textMarkupWidth = Math.Abs(bounds.Width) > float.Epsilon
                        ? Math.Abs(bounds.Width)
                        : StickerHitSide;
                    var textMarkupHeight = Math.Abs(bounds.Height) > float.Epsilon
                        ? Math.Abs(bounds.Height)
                        : StickerHitSide;
                    // bounds.X and bounds.Y are treated as the note's left and top edges in
                    // bottom-left space, so the rect extends downward by the height. Example:
                    // X=100 and Y=500 with zero size give left 100, bottom 476, right 124 and top
                    // 500 before conversion.
                    var textMarkupRect = BuildRectFromBottomLeftSText(
                        bounds.X,
                        bounds.Y - textMarkupHeight,
                        bounds.X + textMarkupWidth,
                        bounds.Y,
                        page);

                    var textBuilder = ApplyCommonAttributes(writer.AddTextAnnotation(), markup, info)
                        .WithFlags("print", "nozoom", "norotate")
                        .WithIcon("Comment")
                        .WithRect(textMarkupRect.Item1, textMarkupRect.Item2, textMarkupRect.Item3, textMarkupRect.Item4);
                    // Colour preference is background colour, then stroke colour, then the default
                    // yellow. This is set after ApplyCommonAttributes, which may already have set
                    // the stroke colour.
                    textBuilder.WithColor(ToXfdfColor(markup.Style.BackgroundColorRgb) ?? ToXfdfColor(markup.Style.ColorRgb) ?? TEXT_NOTE_COLOR);
                    textBuilder.Add();
                    break;
                }
                case TextDecorationMarkup decorationMarkup:
                {
                    // Quad points come in groups of four. If there is no complete group, the
                    // decoration is rejected.
                    var quads = BuildQuads(decorationMarkup.QuadPoints, page);
                    if (!quads.Any())
                        return false;

                    var builder = ApplyCommonAttributes(AddTextDecoration(writer, decorationMarkup.Kind), markup, info)
                        .WithQuads(quads);

                    // Highlights get a default yellow when no colour is set, and 0.4 opacity when
                    // the colour's alpha gives none. GetOpacity returns null for alpha 0 and 255,
                    // so an opaque colour such as 0xFF00FF00 is also written at 0.4. A colour with
                    // alpha 0x80 keeps the 0.502 set by ApplyCommonAttributes.
                    if (decorationMarkup.Kind == MarkupTextDecorationKind.Highlight)
                    {
                        builder.WithColor(ToXfdfColor(markup.Style.ColorRgb) ?? HIGHLIGHT_COLOR);
                        var opacity = GetOpacity(markup.Style.ColorRgb);
                        if (!opacity.HasValue)
                            builder.WithOpacity(HIGHLIGHT_OPACITY);
                    }

                    builder.Add();
                    break;
                }
                case InkMarkup inkMarkup:
                {
                    // NaN points split the list into separate strokes. An empty or all-NaN list
                    // yields no gestures, and the ink is rejected.
                    var gestures = BuildGestures(inkMarkup.Points, page);
                    if (!gestures.Any())
                        return false;

                    // The rect encloses every stroke point, padded by 1 plus half the stroke width
                    // in S-text units.
                    var rect = BuildBoundingRect(gestures.SelectMany(x => x), markup.Style.StrokeWidth);
                    var inkBuilder = ApplyCommonAttributes(writer.AddInk(), markup, info)
                        .WithRect(rect.Item1, rect.Item2, rect.Item3, rect.Item4);

                    foreach (var gesture in gestures)
                    {
                        inkBuilder.AddGesture(gesture);
                    }

                    inkBuilder.Add();
                    break;
                }
                // Shape markups are flattened to sampled polylines and written as ink annotations.
                case RectangleMarkup _:
                case EllipseMarkup _:
                case LineMarkup _:
                case PolylineMarkup _:
                case PolygonMarkup _:
                    return WriteShapeAsInk(writer, markup, info, page);
                case FreeTextMarkup freeTextMarkup:
                {
                    // The MarkupRect overload normalizes the FreeText bounds, so reversed corners
                    // still give a valid rect.
                    var rect = BuildRectFromBottomLeftSText(freeTextMarkup.Bounds, page);
                    ApplyCommonAttributes(writer.AddFreeText(), markup, info)
                        .WithRect(rect.Item1, rect.Item2, rect.Item3, rect.Item4)
                        .Add();
                    break;
                }
                // Markup kinds not handled above are rejected and never become primary.
                default:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Turns a shape markup into ink. It gets a WPF Geometry from the shape's converter,
        /// samples every figure at 1-unit steps, converts each point to PDF space and drops figures
        /// with fewer than two points. It returns false when getting the geometry throws
        /// InvalidOperationException or when no stroke remains; other exceptions propagate.
        /// </summary>
        private static bool WriteShapeAsInk(XfdfBuilder writer, Markup markup, MarkupInfo info, PageInfo page)
        {
            Geometry geometry;
            try
            {
                geometry = MarkupGeometryConverterProvider.GetConverter(markup).ToGeometry().Data;
            }
            catch (InvalidOperationException)
            {
                return false;
            }

            // Shape geometry is in bottom-left S-text space; it is flipped with the S-text page
            // height.
            var gestures = ConvertPathToPoints(geometry)
                .Select(figure => figure.Select(p => ConvertBottomLeftPointToPdf((float)p.X, (float)p.Y, page)).ToList())
                .Where(figure => figure.Count > 1)
                .ToList();

            if (!gestures.Any())
                return false;

            // The rect is padded by the stroke width exactly as for native ink.
            var rect = BuildBoundingRect(gestures.SelectMany(x => x), markup.Style.StrokeWidth);
            var inkBuilder = ApplyCommonAttributes(writer.AddInk(), markup, info)
                .WithRect(rect.Item1, rect.Item2, rect.Item3, rect.Item4);

            foreach (var gesture in gestures)
            {
                inkBuilder.AddGesture(gesture);
            }

            inkBuilder.Add();
            return true;
        }

        /// <summary>
        /// Maps the decoration kind to a builder. Highlight, and any kind not listed, falls through
        /// to a highlight.
        /// </summary>
        private static XfdfBuilder.HighlightXfdfBuilder AddTextDecoration(XfdfBuilder writer, MarkupTextDecorationKind kind)
        {
            switch (kind)
            {
                case MarkupTextDecorationKind.Underline:
                    return writer.AddUnderline();
                case MarkupTextDecorationKind.StrikeOut:
                    return writer.AddStrikeOut();
                case MarkupTextDecorationKind.Squiggly:
                    return writer.AddSquiggly();
                default:
                    return writer.AddHighlight();
            }
        }

        /// <summary>
        /// Sets the attributes shared by every markup-based annotation: date, the print flag, name,
        /// page and title. Style values are added only when present: width is converted from DPI to
        /// S-text units, and opacity comes from the colour's alpha byte. A non-null PrimaryName
        /// makes this annotation a group reply to the page's primary.
        /// </summary>
        private static TBuilder ApplyCommonAttributes<TBuilder>(TBuilder builder, Markup markup, MarkupInfo info)
            where TBuilder : XfdfBuilder.AnnotationXfdfBuilder<TBuilder>
        {
            builder
                .WithDate(info.Date)
                .WithFlags("print")
                .WithName(info.Name)
                .WithPage(info.Page)
                .WithTitle(info.Title);

            var color = ToXfdfColor(markup.Style.ColorRgb);
            if (color != null)
            {
                builder.WithColor(color);
            }

            if (markup.Style.StrokeWidth.HasValue)
            {
                builder.WithWidth(markup.Style.StrokeWidth.Value.DpiToSText());
            }

            var opacity = GetOpacity(markup.Style.ColorRgb);
            if (opacity.HasValue)
            {
                builder.WithOpacity(opacity.Value);
            }

            if (!string.IsNullOrEmpty(info.Contents))
            {
                builder.WithContent(info.Contents);
            }

            if (info.PrimaryName != null)
            {
                builder.InReplyTo(info.PrimaryName).WithReplyType("group");
            }

            return builder;
        }

        /// <summary>
        /// Page 0 and negative pages are clamped to index 0, so they land on the first page
        /// together with page 1.
        /// </summary>
        private static int ToPageNumber(Markup markup)
        {
            // Markup pages are 1-based, while tile manager page indexes are 0-based.
            return Math.Max(markup.Page - 1, 0);
        }

        /// <summary>
        /// Keeps only the low 24 bits as RRGGBB, dropping the alpha byte, and formats them as six
        /// uppercase hex digits. Example: 0x80FF8000 gives #FF8000. Null gives null so callers can
        /// fall back.
        /// </summary>
        private static string ToXfdfColor(int? rgb)
        {
            if (!rgb.HasValue)
                return null;

            return $"#{rgb.Value & 0xFFFFFF:X6}";
        }

        /// <summary>
        /// Reads the alpha byte from bits 24 to 31 of the packed colour and returns it as a
        /// fraction from 0 to 1, rounded to three places. Alpha 0 and alpha 255 both give null,
        /// meaning no opacity attribute is written.
        /// </summary>
        private static double? GetOpacity(int? rgb)
        {
            if (!rgb.HasValue)
                return null;

            // The mask removes the sign extension left by the arithmetic shift, so a negative
            // packed value such as 0x80FF0000 still gives 128. 128/255 rounds to 0.502.
            var alpha = (rgb.Value >> STICKER_SIZE) & 0xFF;
            if (alpha == 0 || alpha == 0xFF)
                return null;

            return Math.Round(alpha / 255d, 3);
        }

        /// <summary>
        /// Splits the point list into strokes at NaN separators and converts each point from
        /// bottom-left S-text into PDF space. Consecutive or trailing NaNs produce no empty
        /// strokes, and single-point strokes are kept.
        /// </summary>
        private static List<List<(float, float)>> BuildGestures(MarkupPoint[] points, PageInfo page)
        {
            var gestures = new List<List<(float, float)>>();
            var gesture = new List<(float, float)>();

            foreach (var point in points)
            {
                if (float.IsNaN(point.X) || float.IsNaN(point.Y))
                {
                    if (gesture.Any())
                    {
                        gestures.Add(gesture);
                    }

                    gesture = new List<(float, float)>();
                    continue;
                }

                // Native markup points are in S-TEXT coordinates (origin bottom-left, values DPI-scaled).
                gesture.Add(ConvertBottomLeftPointToPdfSText(point, page));
            }

            if (gesture.Any())
            {
                gestures.Add(gesture);
            }

            return gestures;
        }

        /// <summary>
        /// Converts text-decoration quad points four at a time and reduces each quad to its
        /// axis-aligned bounds (minX, minY, maxX, maxY) in PDF space. Points left over beyond a
        /// multiple of four are ignored, so ten points make two quads.
        /// </summary>
        private static List<(double, double, double, double)> BuildQuads(MarkupPoint[] quadPoints, PageInfo page)
        {
            var quads = new List<(double, double, double, double)>();
            for (var i = 0; i + 4 <= quadPoints.Length; i += 4)
            {
                var quad = new List<(float, float)>(4);
                for (var p = 0; p < 4; p++)
                {
                    // Native markup points are in S-TEXT coordinates (origin bottom-left, values DPI-scaled).
                    quad.Add(ConvertBottomLeftPointToPdfSText(quadPoints[i + p], page));
                }

                quads.Add((quad.Min(g => g.Item1), quad.Min(g => g.Item2), 
                    quad.Max(g => g.Item1), quad.Max(g => g.Item2)));
            }

            return quads;
        }

        /// <summary>
        /// Returns (left, bottom, right, top) around the points, padded by 1 plus half the stroke
        /// width converted to S-text. The points must not be empty, since Min and Max throw on an
        /// empty sequence.
        /// </summary>
        private static (float, float, float, float) BuildBoundingRect(IEnumerable<(float, float)> points, float? strokeWidth = null)
        {
            // Pad to cover the stroke.
            var padding = 1f + (strokeWidth.HasValue ? strokeWidth.Value.DpiToSText() / 2f : 0f);
            // Materialized once because the points are enumerated four times.
            var pts = points.ToList();
            return (
                pts.Min(p => p.Item1) - padding,
                pts.Min(p => p.Item2) - padding,
                pts.Max(p => p.Item1) + padding,
                pts.Max(p => p.Item2) + padding
            );
        }

        /// <summary>
        /// Writes a legacy container according to its kind. TextNote becomes a sticker note,
        /// TextStickyNote a highlight over recorded text, and RedPencil an ink drawing with an
        /// optional linked note. Page size, rotation and page index come from the container's
        /// PageNumber, which is passed unchanged to the tiles manager and the builder. Any other
        /// kind writes nothing.
        /// </summary>
        private static async System.Threading.Tasks.Task WriteObsoleteAnnotationAsync(XfdfBuilder writer, ITilesManager tilesManager, AnnotationContainer container,
            IObject annotation, string annotationName, bool hasAnnotationText, string annotationText)
        {
            var (pageWidth, pageHeight) = tilesManager.GetPageSize(container.PageNumber);
            var pageRotation = tilesManager.GetPdfPageRotationAngle(container.PageNumber);

            switch (container.Kind)
            {
                case "TextNote":
                {
                    // A legacy text note without text writes only a zero-size note.
                    if (!hasAnnotationText)
                    {
                        WriteAnnotationWithoutMarkups(writer, annotation, annotationName, annotationText, container.PageNumber);
                        break;
                    }

                    // The sticker is a STICKER_SIZE square anchored at the stored position. The
                    // position is measured from the page's top-left in DPI units and converted to
                    // PDF S-text coordinates.
                    var textNoteRect = BuildRectFromTopLeft(
                        (float)container.PositionX,
                        (float)container.PositionY,
                        (float)container.PositionX + STICKER_SIZE,
                        (float)container.PositionY + STICKER_SIZE,
                        pageWidth,
                        pageHeight,
                        pageRotation);
                    writer.AddTextAnnotation()
                        .WithColor("#FFD100")
                        .WithDate(annotation.Created.ToLocalTime())
                        .WithFlags("print", "nozoom", "norotate")
                        .WithName(annotationName)
                        .WithIcon("Comment")
                        .WithPage(container.PageNumber)
                        .WithRect(textNoteRect.Item1, textNoteRect.Item2, textNoteRect.Item3, textNoteRect.Item4)
                        .WithTitle(annotation.Creator.ActualName())
                        .WithContent(annotationText)
                        .Add();
                    break;
                }
                case "TextStickyNote":
                {
                    // Awaited because resolving the range first loads the page's S-text layer.
                    var highlightRect = await GetHighlightRect(container, tilesManager, pageWidth, pageHeight, pageRotation);
                    // An all-zero rect marks a range that could not be parsed, so the highlight is
                    // skipped and a zero-size note is written instead.
                    if (highlightRect.Item1 == 0f && highlightRect.Item2 == 0f && highlightRect.Item3 == 0f && highlightRect.Item4 == 0f)
                    {
                        WriteAnnotationWithoutMarkups(writer, annotation, annotationName, annotationText, container.PageNumber);
                        break;
                    }

                    // Legacy highlights use a fixed yellow at 0.4 opacity and pass the rect
                    // through WithCoords instead of WithRect.
                    var highlightBuilder = writer.AddHighlight()
                        .WithColor("#FFD100")
                        .WithOpacity(0.4f)
                        .WithDate(annotation.Created.ToLocalTime())
                        .WithFlags("print")
                        .WithName(annotationName)
                        .WithPage(container.PageNumber)
                        .WithTitle(annotation.Creator.ActualName())
                        .WithCoords(highlightRect.Item1, highlightRect.Item2, highlightRect.Item3, highlightRect.Item4);

                    if (hasAnnotationText)
                    {
                        highlightBuilder.WithContent(annotationText);
                    }

                    highlightBuilder.Add();
                    break;
                }
                case "RedPencil":
                {
                    // Pencil data holds a path-markup geometry string and an ARGB colour string.
                    // If Geometry.Parse fails on the string, the exception propagates out of
                    // CreateFromAnnotations.
                    var pencilData  = container.ReadData<PencilData>();
                    var originalGeometry = Geometry.Parse(pencilData.Geometry);
                    var gestures = new List<List<(float, float)>>();
                    // Each figure is sampled at 1-unit steps in its DPI space, so the sample
                    // spacing is measured before points are scaled to S-text.
                    foreach (var figure in ConvertPathToPoints(originalGeometry))
                    {
                        var gesture = new List<(float, float)>();
                        foreach (var point in figure)
                        {
                            // Pencil geometry is stored in original page DPI coordinates (top-left).
                            gesture.Add(ConvertTopLeftPointToPdf((float)point.X, (float)point.Y,
                                pageWidth, pageHeight, pageRotation));
                        }
                        gestures.Add(gesture);
                    }

                    // Padding is 1 unit, because no stroke width is passed.
                    var lineRect = BuildBoundingRect(gestures.SelectMany(x => x));
                    // The colour drops the alpha part of the stored ARGB string.
                    var color = ArgbToRgb(pencilData.Color);
                    var inkBuilder = writer.AddInk()
                        .WithColor(color)
                        .WithDate(annotation.Created.ToLocalTime())
                        .WithWidth(2)
                        .WithOpacity(1)
                        .WithName(annotationName)
                        .WithPage(container.PageNumber)
                        .WithRect(lineRect.Item1, lineRect.Item2, lineRect.Item3, lineRect.Item4)
                        .WithTitle(annotation.Creator.ActualName())
                        .WithFlags("print");

                    foreach (var gesture in gestures)
                    {
                        inkBuilder.AddGesture(gesture);
                    }

                    if (hasAnnotationText)
                    {
                        inkBuilder.WithContent(annotationText);
                    }
                    
                    inkBuilder.Add();

                    // When there is text, a separate sticker note is added at the container
                    // position as a group reply to the ink, named with a _note suffix. Its
                    // contents are not set; the text stays on the ink.
                    if (hasAnnotationText)
                    {
                        var textStickerRect = BuildRectFromTopLeft(
                            (float)container.PositionX,
                            (float)container.PositionY,
                            (float)container.PositionX + STICKER_SIZE,
                            (float)container.PositionY + STICKER_SIZE,
                            pageWidth,
                            pageHeight,
                            pageRotation);
                        writer.AddTextAnnotation()
                            .WithColor("#FFD100")
                            .WithDate(annotation.Created.ToLocalTime())
                            .WithFlags("print", "nozoom", "norotate")
                            .WithName(annotationName + "_note")
                            .InReplyTo(annotationName)
                            .WithReplyType("group")
                            .WithIcon("Comment")
                            .WithPage(container.PageNumber)
                            .WithRect(textStickerRect.Item1, textStickerRect.Item2, textStickerRect.Item3, textStickerRect.Item4)
                            .Add();
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Reads the legacy annotation attribute as a serialized list of containers and keeps the
        /// one with the highest Version. Any failure, such as a non-string attribute or a
        /// deserializer error, returns false with a null container, and so does an empty list.
        /// </summary>
        private static bool TryGetContainerFromAnnotation(IObject annotation, out AnnotationContainer container)
        {
            if (!annotation.Attributes.TryGetValue("annotation", out var annotationDoc))
            {
                container = null;
                return false;
            }

            try
            {
                using (var textReader = new StringReader((string)annotationDoc))
                {
                    var annotationList = (List<AnnotationContainer>)AnnotationSerializers.AnnotationSerializer.Deserialize(textReader);
                    container = annotationList.OrderByDescending(x => x.Version).FirstOrDefault();
                    return container != null;
                }
            }
            catch
            {
                container = null;
                return false;
            }
        }

        /// <summary>
        /// Finds a review state for the annotation. Each user-state attribute of its type is
        /// checked in metadata order. A Guid value that names a known state is matched against four
        /// keywords by case-insensitive substring. The first attribute that matches wins, and
        /// within one name the keyword order decides, so a state named "Accepted then Cancelled"
        /// yields Accepted. The annotation's type must be in types, since the indexer throws
        /// otherwise.
        /// </summary>
        private static string TryGetAnnotationState(IObject annotation,
            Dictionary<int, DataClasses.INType> types,
            Dictionary<Guid, DataClasses.INUserState> states)
        {
            string[] userStateNames = {"Accepted", "Rejected", "Cancelled", "Completed"};
            var userStateAttributes = types[annotation.Type.Id].Attributes
                .Where(x => x.Type == DataClasses.MAttrType.UserState);

            foreach (var attribute in userStateAttributes)
            {
                if (annotation.Attributes.TryGetValue(attribute.Name, out var attrValue)
                    && attrValue.GuidValue is Guid guidValue
                    && states.TryGetValue(guidValue, out var state))
                {
                    var stateName = state.Name;
                    var key = userStateNames.FirstOrDefault(s =>
                        stateName.IndexOf(s, StringComparison.InvariantCultureIgnoreCase) != -1);

                    if (key != null)
                    {
                        return key;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Expects a #AARRGGBB string. Skipping the # and the two alpha digits leaves RRGGBB, so
        /// #80FF0000 becomes #FF0000. A string shorter than nine characters makes Substring throw.
        /// </summary>
        private static string ArgbToRgb(string argb)
        {
            return "#" + argb.Substring(3, 6);
        }

        /// <summary>
        /// Resolves a legacy sticky note's recorded text range into a PDF rect. The range string
        /// for the page must hold four comma-separated invariant-culture numbers (x1,y1,x2,y2); any
        /// other count returns the all-zero tuple. Parts that fail to parse are dropped, so
        /// 10,20,abc,30,40 still counts as four values.
        /// </summary>
        private static async System.Threading.Tasks.Task<(float, float, float, float)> GetHighlightRect(AnnotationContainer container, ITilesManager tilesManager,
            float pageWidth, float pageHeight, int pageRotation)
        {
            var fixedTextRange = container.ReadData<TextStickyNoteData>()
                .GetFixedTextRange(container.PageNumber);
            var raw = fixedTextRange[container.PageNumber];
            var values = new List<float>();
            foreach (var part in raw.Split(','))
            {
                if (float.TryParse(part, NumberStyles.Number, CultureInfo.InvariantCulture, out var value))
                {
                    values.Add(value);
                }
            }

            if (values.Count != 4)
            {
                return default;
            }

            // Recorded fixed-text geometry is in original page pixels, but highlight quads are
            // resolved in rendered S-text coordinates.
            var x1 = values[0].DpiToSText();
            var y1 = values[1].DpiToSText();
            var x2 = values[2].DpiToSText();
            var y2 = values[3].DpiToSText();
            const float HIGHLIGHT_TOP_SPREAD = 5f;
            const float HIGHLIGHT_BOTTOM_SPREAD = 5f;

            // The page is loaded, and the load awaited, before selection quads are requested for
            // it, so the quads are taken from a loaded page.
            await tilesManager.LoadSTextPage(container.PageNumber);
            var quads = tilesManager.GetSelectionQuads(container.PageNumber, x1, y1, x2, y2);
            float left, right, top, bottom;

            // When quads are found, the rect is the union of all of them in top-left space, where
            // top is the smallest Y and bottom the largest.
            if (quads.Any())
            {
                left = quads.Min(q => Math.Min(q.Ul.X, q.Ll.X));
                right = quads.Max(q => Math.Max(q.Ur.X, q.Lr.X));
                top = quads.Min(q => Math.Min(q.Ul.Y, q.Ur.Y));
                bottom = quads.Max(q => Math.Max(q.Ll.Y, q.Lr.Y));
            }
            else
            {
                left = Math.Min(x1, x2);
                right = Math.Max(x1, x2);
                top = Math.Min(y1, y2);
                bottom = Math.Max(y1, y2);

                // A range of zero height, for example y1 = y2 = 100, is spread to top 95 and
                // bottom 105 so the fallback highlight has visible height.
                if (Math.Abs(top - bottom) < 0.1)
                {
                    top -= HIGHLIGHT_TOP_SPREAD;
                    bottom += HIGHLIGHT_BOTTOM_SPREAD;
                }
            }

            return BuildRectFromTopLeftSText(left, top, right, bottom, pageWidth, pageHeight, pageRotation);
        }

        /// <summary>
        /// Brings any angle into the range 0 to 359. C# % keeps the sign, so -90 becomes 270 and
        /// 450 becomes 90.
        /// </summary>
        private static int NormalizeRotation(int rotation)
        {
            rotation %= 360;
            if (rotation < 0)
            {
                rotation += 360;
            }

            return rotation;
        }

        /// <summary>
        /// Passes the point to the raw conversion without changing units; the caller decides the
        /// units.
        /// </summary>
        private static (float, float) ConvertTopLeftPointToPdfUser(float sourceX, float sourceY, float pageWidth, float pageHeight, int pageRotation)
        {
            return ConvertTopLeftPointToPdfRaw(sourceX, sourceY, pageWidth, pageHeight, pageRotation);
        }

        /// <summary>
        /// Точка в координатах страницы (верхний левый угол, DPI) → координаты PDF (нижний левый угол).
        /// Warning: используется только для геометрии в DPI (фигуры, карандаш).
        /// </summary>
        private static (float, float) ConvertTopLeftPointToPdf(float sourceX, float sourceY, float pageWidth, float pageHeight, int pageRotation)
        {
            // The conversion runs in DPI space with the DPI page size, and only the result is
            // scaled to S-text.
            var (x, y) = ConvertTopLeftPointToPdfUser(sourceX, sourceY, pageWidth, pageHeight,
                pageRotation);
            return (x.DpiToSText(), y.DpiToSText());
        }

        /// <summary>
        /// Точка в координатах страницы (верхний левый угол, S-текст) → координаты PDF (нижний левый угол).
        /// Warning: только для координат в S-TEXT.
        /// </summary>
        private static (float, float) ConvertTopLeftPointToPdfSText(float sourceX, float sourceY, float pageWidth, float pageHeight, int pageRotation)
        {
            // The page size is scaled to S-text so it matches the units of the source point before
            // the flip.
            var widthDpi = pageWidth.DpiToSText();
            var heightDpi = pageHeight.DpiToSText();
            return ConvertTopLeftPointToPdfRaw(sourceX, sourceY, widthDpi, heightDpi, pageRotation);
        }

        private static (float, float) ConvertBottomLeftPointToPdf(float sourceX, float sourceY, PageInfo page)
        {
            // Flips a bottom-left S-text Y into top-left space, then converts it. At rotation 0
            // the two flips cancel: with an S-text height of 800, the point (100, 50) becomes
            // top-left (100, 750) and then PDF (100, 50).
            return ConvertTopLeftPointToPdfSText(sourceX, page.Height.DpiToSText() - sourceY, page.Width, page.Height,
                page.Rotation);
        }

        /// <summary>
        /// Координаты в S-TEXT: начало в нижнем левом углу.
        /// Warning: результат — внутренние координаты PDF (начало в нижнем левом углу страницы).
        /// </summary>
        private static (float, float) ConvertBottomLeftPointToPdfSText(MarkupPoint point, PageInfo page)
        {
            // Same flip as ConvertBottomLeftPointToPdf, but taking a MarkupPoint.
            return ConvertTopLeftPointToPdfSText(point.X, page.Height.DpiToSText() - point.Y, page.Width,
                page.Height, page.Rotation);
        }

        private static (float, float, float, float) BuildRectFromBottomLeftSText(MarkupRect bounds, PageInfo page)
        {
            // Orders X/Right and Y/Bottom, which may be reversed, so that min and max edges are
            // passed on.
            return BuildRectFromBottomLeftSText(
                Math.Min(bounds.X, bounds.Right),
                Math.Min(bounds.Y, bounds.Bottom),
                Math.Max(bounds.X, bounds.Right),
                Math.Max(bounds.Y, bounds.Bottom),
                page);
        }

        /// <summary>
        /// Flips the bottom and top edges into top-left space using the S-text page height, then
        /// converts all four corners. Example: with a height of 800, bottom 100 and top 150 become
        /// top-left top 650 and bottom 700.
        /// </summary>
        private static (float, float, float, float) BuildRectFromBottomLeftSText(float sourceLeft, float sourceBottom, float sourceRight, float sourceTop, PageInfo page)
        {
            var pageHeightDpi = page.Height.DpiToSText();
            var topLeftTop = pageHeightDpi - sourceTop;
            var topLeftBottom = pageHeightDpi - sourceBottom;

            return BuildRectFromTopLeftSText(sourceLeft, topLeftTop, sourceRight, topLeftBottom, page.Width,
                page.Height, page.Rotation);
        }

        /// <summary>
        /// Maps a top-left point to PDF space for the page rotation; all inputs must share the same
        /// units. At 0 only Y flips, so (100, 50) on an 800-high page gives (100, 750). At 90 the
        /// axes swap, at 180 X mirrors across the width, and at 270 the axes both swap and mirror.
        /// Angles that are not multiples of 90 after normalization use the 0 case.
        /// </summary>
        private static (float, float) ConvertTopLeftPointToPdfRaw(float sourceX, float sourceY, float pageWidth, float pageHeight, int pageRotation)
        {
            switch (NormalizeRotation(pageRotation))
            {
                case 0:
                    return (sourceX, pageHeight - sourceY);
                case 90:
                    return (sourceY, sourceX);
                case 180:
                    return (pageWidth - sourceX, sourceY);
                case 270:
                    return (pageHeight - sourceY, pageWidth - sourceX);
                default:
                    return (sourceX, pageHeight - sourceY);
            }
        }

        /// <summary>
        /// Orders the edges, converts all four corners and takes the min and max. Under 90 or 270
        /// rotation the converted corners swap axes, so no single pair of corners gives the bounds.
        /// Returns (left, bottom, right, top) in PDF order.
        /// </summary>
        private static (float, float, float, float) BuildRectFromTopLeftUser(float sourceLeft, float sourceTop,
            float sourceRight, float sourceBottom, float pageWidth, float pageHeight, int pageRotation)
        {
            var left = Math.Min(sourceLeft, sourceRight);
            var right = Math.Max(sourceLeft, sourceRight);
            var top = Math.Min(sourceTop, sourceBottom);
            var bottom = Math.Max(sourceTop, sourceBottom);

            var p1 = ConvertTopLeftPointToPdfUser(left, top, pageWidth, pageHeight, pageRotation);
            var p2 = ConvertTopLeftPointToPdfUser(right, top, pageWidth, pageHeight, pageRotation);
            var p3 = ConvertTopLeftPointToPdfUser(right, bottom, pageWidth, pageHeight, pageRotation);
            var p4 = ConvertTopLeftPointToPdfUser(left, bottom, pageWidth, pageHeight, pageRotation);

            var pdfLeft = Math.Min(Math.Min(p1.Item1, p2.Item1), Math.Min(p3.Item1, p4.Item1));
            var pdfBottom = Math.Min(Math.Min(p1.Item2, p2.Item2), Math.Min(p3.Item2, p4.Item2));
            var pdfRight = Math.Max(Math.Max(p1.Item1, p2.Item1), Math.Max(p3.Item1, p4.Item1));
            var pdfTop = Math.Max(Math.Max(p1.Item2, p2.Item2), Math.Max(p3.Item2, p4.Item2));

            return (pdfLeft, pdfBottom, pdfRight, pdfTop);
        }

        /// <summary>
        /// Прямоугольник из верхнего левого угла страницы в координаты PDF.
        /// Warning: только для координат в DPI (стикеры).
        /// </summary>
        private static (float, float, float, float) BuildRectFromTopLeft(float sourceLeft, float sourceTop, float sourceRight, float sourceBottom,
            float pageWidth, float pageHeight, int pageRotation)
        {
            // Corners are converted in DPI space, then each edge is scaled to S-text.
            var (left, bottom, right, top) = BuildRectFromTopLeftUser(sourceLeft, sourceTop, sourceRight,
                sourceBottom, pageWidth, pageHeight, pageRotation);
            return (left.DpiToSText(), bottom.DpiToSText(), right.DpiToSText(), top.DpiToSText());
        }

        /// <summary>
        /// Прямоугольник из верхнего левого угла страницы в координаты PDF.
        /// Warning: только для координат в S-TEXT (результаты GetSelectionQuads, rect аннотаций маркера).
        /// </summary>
        private static (float, float, float, float) BuildRectFromTopLeftSText(float sourceLeft, float sourceTop,
            float sourceRight, float sourceBottom, float pageWidth, float pageHeight, int pageRotation)
        {
            // Uses the same corner-and-bounds method as BuildRectFromTopLeftUser, but the page
            // size is scaled to S-text inside each point conversion.
            var left = Math.Min(sourceLeft, sourceRight);
            var right = Math.Max(sourceLeft, sourceRight);
            var top = Math.Min(sourceTop, sourceBottom);
            var bottom = Math.Max(sourceTop, sourceBottom);

            var p1 = ConvertTopLeftPointToPdfSText(left, top, pageWidth, pageHeight, pageRotation);
            var p2 = ConvertTopLeftPointToPdfSText(right, top, pageWidth, pageHeight, pageRotation);
            var p3 = ConvertTopLeftPointToPdfSText(right, bottom, pageWidth, pageHeight, pageRotation);
            var p4 = ConvertTopLeftPointToPdfSText(left, bottom, pageWidth, pageHeight, pageRotation);

            var pdfLeft = Math.Min(Math.Min(p1.Item1, p2.Item1), Math.Min(p3.Item1, p4.Item1));
            var pdfBottom = Math.Min(Math.Min(p1.Item2, p2.Item2), Math.Min(p3.Item2, p4.Item2));
            var pdfRight = Math.Max(Math.Max(p1.Item1, p2.Item1), Math.Max(p3.Item1, p4.Item1));
            var pdfTop = Math.Max(Math.Max(p1.Item2, p2.Item2), Math.Max(p3.Item2, p4.Item2));

            return (pdfLeft, pdfBottom, pdfRight, pdfTop);
        }

        /// <summary>
        /// Flattens the geometry so curves become line segments, then walks each figure and
        /// resamples its straight runs every samplingInterval units. Each figure yields one list
        /// that starts at its start point; a figure with no segments stays a single point. Any
        /// remaining Bezier segments are joined straight to their end point, ignoring control
        /// points. PolyBezier points come in triples whose third point (index 2, 5, 8, ...) is the
        /// end.
        /// </summary>
        private static List<List<Point>> ConvertPathToPoints(Geometry geometry, double samplingInterval = 1.0)
        {
            var pathGeometry = geometry.GetFlattenedPathGeometry();
            var result = new List<List<Point>>();

            foreach (var figure in pathGeometry.Figures)
            {
                var tempPath = new List<Point>();
                result.Add(tempPath);
                var lastPoint = figure.StartPoint;
                tempPath.Add(lastPoint);

                foreach (var segment in figure.Segments)
                {
                    if (segment is LineSegment lineSegment)
                    {
                        SampleLine(lastPoint, lineSegment.Point, samplingInterval, tempPath);
                        lastPoint = lineSegment.Point;
                    }
                    else if (segment is PolyLineSegment polyLineSegment)
                    {
                        foreach (var point in polyLineSegment.Points)
                        {
                            SampleLine(lastPoint, point, samplingInterval, tempPath);
                            lastPoint = point;
                        }
                    }
                    else if (segment is BezierSegment bezierSegment)
                    {
                        SampleLine(lastPoint, bezierSegment.Point3, samplingInterval, tempPath);
                        lastPoint = bezierSegment.Point3;
                    }
                    else if (segment is PolyBezierSegment polyBezierSegment)
                    {
                        for (int i = 2; i < polyBezierSegment.Points.Count; i += 3)
                        {
                            SampleLine(lastPoint, polyBezierSegment.Points[i], samplingInterval, tempPath);
                            lastPoint = polyBezierSegment.Points[i];
                        }
                    }
                }

                // A closed figure is resampled back to its start point only when it already has
                // more than one point.
                if (figure.IsClosed && tempPath.Count > 1)
                {
                    SampleLine(lastPoint, figure.StartPoint, samplingInterval, tempPath);
                }
            }

            return result;
        }

        /// <summary>
        /// Appends points every interval along the run from start to end. The start point itself is
        /// not added, because the caller has already added it.
        /// </summary>
        private static void SampleLine(Point start, Point end, double interval, List<Point> points)
        {
            var distance = (end - start).Length;
            // A short run adds only the end point, so a zero-length run repeats the start point.
            if (distance <= interval)
            {
                points.Add(end);
                return;
            }

            var direction = end - start;
            direction.Normalize();

            // Example with interval 1 from (0,0) to (3.4,0): three points are added at x = 1, 2
            // and 3. The end is 0.4 away, within half an interval, so it is not added. For an end
            // at (3.6,0) the gap is 0.6, so the end is added.
            var segments = (int)(distance / interval);
            for (int i = 1; i <= segments; i++)
            {
                var point = start + direction * (i * interval);
                points.Add(point);
            }

            if ((points[points.Count - 1] - end).Length > interval * 0.5)
            {
                points.Add(end);
            }
        }

        /// <summary>
        /// Page width, height and rotation as returned by the tiles manager. The conversions scale
        /// width and height with DpiToSText where S-text units are needed.
        /// </summary>
        private readonly struct PageInfo
        {
            public PageInfo(float width, float height, int rotation)
            {
                Width = width;
                Height = height;
                Rotation = rotation;
            }

            public float Width { get; }

            public float Height { get; }

            public int Rotation { get; }
        }

        /// <summary>
        /// Per-markup values for ApplyCommonAttributes. PrimaryName is null for a page's primary
        /// and names that primary otherwise. Page is 0-based, and Contents may be null.
        /// </summary>
        private readonly struct MarkupInfo
        {
            public MarkupInfo(string name, string primaryName, int page, DateTime date, string title, string contents)
            {
                Name = name;
                PrimaryName = primaryName;
                Page = page;
                Date = date;
                Title = title;
                Contents = contents;
            }

            public string Name { get; }

            public string PrimaryName { get; }

            public int Page { get; }

            public DateTime Date { get; }

            public string Title { get; }

            public string Contents { get; }
        }
    }
}
