using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using System.Xaml;
using System.Xml;

namespace Welletec.Pilot.XpsRender.Tools
{
    /// <summary>
    /// Структура страницы в формате XPS представляет собой XML-файл язык разметки которого соответствует XAML.
    /// Поэтому, при загрузке страницы через стандартный штатный XAML-парсер WPF, можно выполнить вредоносный код,
    /// добавив его в XPS-документ. Данный парсер позволяет ограничить загрузку XAML-документов при разборе
    /// XPS-документов для защиты от подобного рода атак.
    /// </summary>
    public static class SafeXamlLoader
    {
        /// <summary>
        /// Пространство имен стандарта XAML.
        /// </summary>
        public const string PRESENTATION_NAMESPACE = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        /// <summary>
        /// Максимально допустимый размер XAML-документа в байтах (32 Mбайт).
        /// </summary>
        private const int MAX_XAML_LENGTH = 32 * 1024 * 1024;
        /// <summary>
        /// Максимально допустимый уровень вложенности элементов в XAML-документе.
        /// </summary>
        private const int MAX_DEPTH = 256;

        /// <summary>
        /// Поддерживаемые для отображения типы данных в XAML-документе. Перечень типов приводится в соответствие
        /// стандарту XPS.
        /// </summary>
        private static readonly HashSet<Type> AllowedTypes = new HashSet<Type>
        {
            #region Базовый типы данных
            typeof(string),
            typeof(double),
            typeof(int),
            typeof(bool),
            typeof(NullExtension),
            typeof(StaticResourceExtension),
            #endregion
            #region Примитивы отображения
            typeof(ResourceDictionary),
            typeof(System.Windows.Documents.FixedPage),
            typeof(System.Windows.Controls.Canvas),
            typeof(System.Windows.Controls.Grid),
            typeof(System.Windows.Controls.StackPanel),
            typeof(System.Windows.Controls.DockPanel),
            typeof(System.Windows.Controls.WrapPanel),
            typeof(System.Windows.Controls.Border),
            typeof(System.Windows.Controls.Viewbox),
            typeof(System.Windows.Controls.TextBlock),
            typeof(System.Windows.Controls.Image),
            typeof(System.Windows.Controls.ColumnDefinition),
            typeof(System.Windows.Controls.RowDefinition),
            #endregion
            #region Геометрические объекты
            typeof(System.Windows.Shapes.Path),
            typeof(System.Windows.Shapes.Rectangle),
            typeof(System.Windows.Shapes.Ellipse),
            typeof(System.Windows.Shapes.Line),
            typeof(System.Windows.Shapes.Polyline),
            typeof(System.Windows.Shapes.Polygon),
            #endregion
            typeof(System.Windows.Documents.Glyphs),
            typeof(System.Windows.Documents.Run),
            typeof(System.Windows.Documents.Span),
            typeof(System.Windows.Documents.Bold),
            typeof(System.Windows.Documents.Italic),
            typeof(System.Windows.Documents.Underline),
            typeof(System.Windows.Documents.LineBreak),
            typeof(System.Windows.Documents.Paragraph),
            typeof(System.Windows.Documents.Section),
            typeof(System.Windows.TextDecoration),
            typeof(System.Windows.TextDecorationCollection),
            #region Кисти
            typeof(System.Windows.Media.FontFamily),
            typeof(System.Windows.Media.SolidColorBrush),
            typeof(System.Windows.Media.LinearGradientBrush),
            typeof(System.Windows.Media.RadialGradientBrush),
            typeof(System.Windows.Media.GradientStop),
            typeof(System.Windows.Media.GradientStopCollection),
            typeof(System.Windows.Media.ImageBrush),
            typeof(System.Windows.Media.DrawingBrush),
            typeof(System.Windows.Media.VisualBrush),
            #endregion
            #region Visual-объекты
            typeof(System.Windows.Media.DrawingGroup),
            typeof(System.Windows.Media.GeometryDrawing),
            typeof(System.Windows.Media.ImageDrawing),
            typeof(System.Windows.Media.DrawingImage),
            typeof(System.Windows.Media.Pen),
            typeof(System.Windows.Media.Imaging.BitmapImage),
            #endregion
            #region Графические примитивы
            typeof(System.Windows.Media.PathGeometry),
            typeof(System.Windows.Media.PathFigure),
            typeof(System.Windows.Media.PathFigureCollection),
            typeof(System.Windows.Media.PathSegmentCollection),
            typeof(System.Windows.Media.LineSegment),
            typeof(System.Windows.Media.PolyLineSegment),
            typeof(System.Windows.Media.BezierSegment),
            typeof(System.Windows.Media.PolyBezierSegment),
            typeof(System.Windows.Media.QuadraticBezierSegment),
            typeof(System.Windows.Media.PolyQuadraticBezierSegment),
            typeof(System.Windows.Media.ArcSegment),
            typeof(System.Windows.Media.RectangleGeometry),
            typeof(System.Windows.Media.EllipseGeometry),
            typeof(System.Windows.Media.LineGeometry),
            typeof(System.Windows.Media.GeometryGroup),
            typeof(System.Windows.Media.CombinedGeometry),
            typeof(System.Windows.Media.GeometryCollection),
            typeof(System.Windows.Media.DoubleCollection),
            typeof(System.Windows.Media.PointCollection),
            #endregion
            #region Трансформации
            typeof(System.Windows.Media.MatrixTransform),
            typeof(System.Windows.Media.RotateTransform),
            typeof(System.Windows.Media.ScaleTransform),
            typeof(System.Windows.Media.TranslateTransform),
            typeof(System.Windows.Media.SkewTransform),
            typeof(System.Windows.Media.TransformGroup),
            typeof(System.Windows.Media.TransformCollection),
            #endregion
            #region Эффекты
            typeof(System.Windows.Media.Effects.DropShadowEffect),
            typeof(System.Windows.Media.Effects.BlurEffect)
            #endregion
        };
        /// <summary>
        /// Поддерживаемые для отображения типы-владельцы прикрепленных свойств, используемых в XAML-документе.
        /// </summary>
        private static readonly HashSet<Type> AllowedAttachedPropertyOwners = new HashSet<Type>
        {
            typeof(System.Windows.Controls.Canvas),
            typeof(System.Windows.Controls.Grid),
            typeof(System.Windows.Controls.Panel),
            typeof(System.Windows.Controls.DockPanel),
            typeof(System.Windows.Controls.TextBlock),
            typeof(System.Windows.Documents.TextElement),
            typeof(System.Windows.Media.TextOptions),
            typeof(System.Windows.Media.RenderOptions),
            typeof(System.Windows.Documents.FixedPage)
        };
        /// <summary>
        /// Перечень разрешенных директивы языка XAML для использования в XAML-страницах.
        /// </summary>
        private static readonly HashSet<XamlDirective> AllowedDirectives = new HashSet<XamlDirective>
        {
            XamlLanguage.Items,
            XamlLanguage.Initialization,
            XamlLanguage.PositionalParameters,
            XamlLanguage.Key,
            XamlLanguage.Name,
            XamlLanguage.Uid,
            XamlLanguage.Lang,
            XamlLanguage.Space
        };
        /// <summary>
        /// Наименования свойств XAML-объектов, работающих с URI-ссылками.
        /// </summary>
        private static readonly HashSet<string> UriMemberNames = new HashSet<string>(StringComparer.Ordinal)
        {
            "Source",
            "UriSource",
            "ImageSource",
            "FontUri",
            "NavigateUri",
            "BaseUri",
            "FontFamily",
            "Cursor"
        };
        /// <summary>
        /// Типы данных в XAML-документах, работающих с URI-ссылками.
        /// </summary>
        private static readonly HashSet<Type> UriValueTypes = new HashSet<Type>
        {
            typeof(Uri),
            typeof(ImageSource),
            typeof(System.Windows.Media.FontFamily),
            typeof(System.Windows.Input.Cursor)
        };
        /// <summary>
        /// Загрузка и разбор XAML-документа.
        /// </summary>
        /// <param name="xaml">XAML-документ в текстовом формате.</param>
        /// <returns>Корневой элемент в созданном XAML-документе. При чтении документа включается контроль
        /// превышения допустимых размеров. Также выполняется заранее запрет на доступ к отдельным типам
        /// XAML-объектов, в которых может быть использованный вредоносный код.</returns>
        public static object Load(string xaml)
        {
            // A null or empty page yields null instead of an exception, so callers must handle a
            // missing root.
            if (string.IsNullOrEmpty(xaml))
                return null;
            // The length check counts UTF-16 characters, not bytes, so the 32 MB limit is really
            // 32 Mi characters; it rejects oversized input before any parsing work starts.
            if (xaml.Length > MAX_XAML_LENGTH)
                throw new UnsafeXamlException("XAML is too large");

            // The default XML namespace is bound to the presentation namespace, so page markup
            // without an xmlns declaration still resolves to WPF types and goes through the same
            // allow-list.
            var nameTable = new NameTable();
            var xmlns = new XmlNamespaceManager(nameTable);
            xmlns.AddNamespace(string.Empty, PRESENTATION_NAMESPACE);
            var xamlContext = new XmlParserContext(null, xmlns, null, XmlSpace.None);
            // DTDs are prohibited and no resolver is set, so entity expansion and external fetches
            // cannot happen; MaxCharactersInDocument repeats the size limit inside the XML reader
            // as well.
            var settings = new XmlReaderSettings
            {
                DtdProcessing = DtdProcessing.Prohibit,
                XmlResolver = null,
                IgnoreWhitespace = false,
                MaxCharactersInDocument = MAX_XAML_LENGTH
            };
            // The readers are layered so that every node passes through ValidatingXamlReader
            // before the WPF object writer sees it; an object is only created after its node has
            // been checked.
            using (var xmlReader = XmlReader.Create(new StringReader(xaml), settings, xamlContext))
            using (var xamlreader = new XamlXmlReader(xmlReader, System.Windows.Markup.XamlReader.GetWpfSchemaContext(), new XamlXmlReaderSettings { ProvideLineInfo = true }))
            using (var secureReader = new ValidatingXamlReader(xamlreader))
                return System.Windows.Markup.XamlReader.Load(secureReader);
        }
        /// <summary>
        /// Загрузчик XAML-страниц из файлов.
        /// </summary>
        /// <param name="stream">Поток данных, содержащий XAML-страницу.</param>
        /// <returns>Декодированная XAML-страница.</returns>
        public static object Load(Stream stream)
        {
            // A null stream yields null, matching the empty-string case of the text overload.
            if (stream == null)
                return null;
            // The StreamReader owns the stream and disposes it, so the caller's stream is closed
            // after loading.
            using (var reader = new StreamReader(stream))
                return Load(reader.ReadToEnd());
        }
        /// <summary>
        /// Проверка допустимости ссылки в XAML-документе. Допускаются только относительные ссылки и ссылки
        /// типа "pack://application:". Ссылки на сетевые папки и ссылки с указанием протокола недопустимы.
        /// </summary>
        /// <param name="value">Проверяемое значение ссылки.</param>
        /// <returns>True - ссылка допустима, false - ссылка нарушает правила и отсекается.</returns>
        internal static bool IsSafeUri(string value)
        {
            // Null and blank values count as safe because they carry no link target.
            if (value == null)
                return true;
            value = value.Trim();
            if (value.Length == 0)
                return true;
            // Leading backslashes or double slashes mean a UNC share or a scheme-relative host, so
            // they are rejected before the absolute-URI test, which might not catch them.
            if (value.StartsWith(@"\\", StringComparison.Ordinal)
                || value.StartsWith("//", StringComparison.Ordinal))
                return false;
            if (value.StartsWith("pack://application:", StringComparison.OrdinalIgnoreCase))
                return true;
            // A value is accepted only if it does not parse as an absolute URI and has no
            // backslash, so "file:..." and "C:\x" both fail while "images/a.png" passes.
            return !Uri.TryCreate(value, UriKind.Absolute, out _) && value.IndexOf('\\') < 0;
        }

        /// <summary>
        /// Класс-перехватчик с контролем корректности XAML-документов на основе свойств, типов данных и директив,
        /// указанных в парсере.
        /// </summary>
        private sealed class ValidatingXamlReader : System.Xaml.XamlReader, IXamlLineInfo
        {
            private readonly XamlXmlReader _inner;
            /// <summary>
            /// The stacks mirror the open member and object nodes, so a value can be judged by the
            /// member it belongs to and by that member's owner type.
            /// </summary>
            private readonly Stack<XamlMember> _members = new Stack<XamlMember>();
            private readonly Stack<XamlType> _objects = new Stack<XamlType>();

            /// <summary>
            /// Конструктор перехватчика контроля корректности XAML-документов.
            /// </summary>
            /// <param name="inner">Объект-наследник от типового перехватчика содержимого
            /// XAML-документов.</param>
            public ValidatingXamlReader(XamlXmlReader inner)
            {
                _inner = inner;
            }
            /// <summary>
            /// Перехват обращений к XAML-документам.
            /// </summary>
            /// <returns>True - читатель XAML-документа идет дальше к следующему символу,
            /// false - читатель XAML-документа выходит иначе и его работа должна быть завершена.</returns>
            public override bool Read()
            {
                if (!_inner.Read())
                    return false;
                // Validation runs after the inner read and before the node is exposed, so a
                // rejected node is never handed to the object writer.
                Validate();
                return true;
            }
            /// <summary>
            /// Типа символа XAML-документа.
            /// </summary>
            public override XamlNodeType NodeType => _inner.NodeType;
            /// <summary>
            /// Признак достижения конца XAML-страницы.
            /// </summary>
            public override bool IsEof => _inner.IsEof;
            /// <summary>
            /// Пространство имен XAML-документа.
            /// </summary>
            public override NamespaceDeclaration Namespace => _inner.Namespace;
            /// <summary>
            /// Тип символа XAML-документа.
            /// </summary>
            public override XamlType Type => _inner.Type;
            /// <summary>
            /// Значение символа XAML-документа.
            /// </summary>
            public override object Value => _inner.Value;
            /// <summary>
            /// Свойство текущего элемента XAML-документа.
            /// </summary>
            public override XamlMember Member => _inner.Member;
            /// <summary>
            /// Схема XAML-документа.
            /// </summary>
            public override XamlSchemaContext SchemaContext => _inner.SchemaContext;
            /// <summary>
            /// Наличие информации о строке XAML-документа.
            /// </summary>
            public bool HasLineInfo => _inner.HasLineInfo;
            /// <summary>
            /// Номер строки в XAML-документе.
            /// </summary>
            public int LineNumber => _inner.LineNumber;
            /// <summary>
            /// Позиция в строке в XAML-документе.
            /// </summary>
            public int LinePosition => _inner.LinePosition;
            /// <summary>
            /// Освобождение внутренних структур данных перехватчика.
            /// </summary>
            /// <param name="disposing">Метод работы объекта.</param>
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                    ((IDisposable)_inner).Dispose();
                base.Dispose(disposing);
            }
            /// <summary>
            /// Проверка корректности XAML-документа.
            /// </summary>
            private void Validate()
            {
                // The XAML node stream is strictly nested, so pushing on Start/Get nodes and
                // popping on End nodes keeps both stacks in step with the document.
                switch (_inner.NodeType)
                {
                    case XamlNodeType.StartObject:
                        ValidateType(_inner.Type);
                        _objects.Push(_inner.Type);
                        break;
                    case XamlNodeType.GetObject:
                        // GetObject nodes refer to an existing collection property instead of a
                        // new type, so there is nothing to check; null is pushed only to keep the
                        // stack balanced.
                        _objects.Push(null);
                        break;
                    case XamlNodeType.EndObject:
                        if (_objects.Count > 0)
                            _objects.Pop();
                        break;
                    case XamlNodeType.StartMember:
                        ValidateMember(_inner.Member);
                        _members.Push(_inner.Member);
                        break;
                    case XamlNodeType.EndMember:
                        if (_members.Count > 0)
                            _members.Pop();
                        break;
                    case XamlNodeType.Value:
                        ValidateValue(_inner.Value);
                        break;
                }

                // Depth counts objects and members together, so 256 allows about 128 nested
                // elements, because each element level adds one object and one member.
                if (_objects.Count + _members.Count > MAX_DEPTH)
                    Fail("XAML is nested too deeply");
            }
            /// <summary>
            /// Проверка типов данных в XAML-документе.
            /// </summary>
            /// <param name="type">Тип символа XAML-документа.</param>
            private void ValidateType(XamlType type)
            {
                // An unresolved type has no CLR type to compare against the allow-list, so it is
                // rejected outright.
                if (type == null || type.IsUnknown || type.UnderlyingType == null)
                    Fail("Unknown XAML type '" + type?.Name + "'");
                // The check uses an exact type match, so subclasses of allowed types are rejected.
                if (!AllowedTypes.Contains(type.UnderlyingType))
                    Fail("XAML type '" + type.UnderlyingType.FullName + "' is not allowed");
            }
            /// <summary>
            /// Проверка моделей в XAML-документе.
            /// </summary>
            /// <param name="member">Модель содержимого символа XAML-документа.</param>
            private void ValidateMember(XamlMember member)
            {
                if (member == null)
                    Fail("Unknown XAML member");
                if (member.IsDirective)
                {
                    // Only the listed XAML directives are allowed; others such as x:Class or
                    // x:Code throw.
                    if (!(member is XamlDirective directive) || !AllowedDirectives.Contains(directive))
                        Fail("XAML directive '" + member.Name + "' is not allowed");
                    // Allowed directives skip the checks below, because they have no declaring CLR
                    // owner.
                    return;
                }

                if (member.IsUnknown)
                    Fail("Unknown XAML member '" + member.Name + "'");
                // Event members are rejected so markup cannot attach handlers.
                if (member.IsEvent)
                    Fail("XAML event '" + member.Name + "' is not allowed");

                var owner = member.DeclaringType?.UnderlyingType;
                if (member.IsAttachable)
                {
                    if (owner == null || !AllowedAttachedPropertyOwners.Contains(owner))
                        Fail("Attached property '" + member.DeclaringType?.Name + "." + member.Name + "' is not allowed");
                }

                // A ResourceDictionary could pull in external XAML through Source or
                // MergedDictionaries, which would bypass this validation, so both are blocked.
                if (typeof(ResourceDictionary).IsAssignableFrom(owner))
                {
                    if (member.Name == "Source" || member.Name == "MergedDictionaries")
                        Fail("ResourceDictionary." + member.Name + " is not allowed");
                }
            }
            /// <summary>
            /// Проверка типов данных моделей в XAML-документе.
            /// </summary>
            /// <param name="value">Тип символа XAML-документа.</param>
            private void ValidateValue(object value)
            {
                // Only string values are checked, and only inside a member; any other value is
                // ignored.
                if (!(value is string text) || _members.Count == 0)
                    return;
                if (IsUriMember(_members.Peek()) && !IsSafeUri(text))
                    Fail($"URI '{text}' is not allowed");
            }
            /// <summary>
            /// Дополнительная проверка типа URL в XAML-документах.
            /// </summary>
            /// <param name="member">Модель в XAML-документе.</param>
            /// <returns>Признак наличия URL-ссылки в XAML-документе.</returns>
            private bool IsUriMember(XamlMember member)
            {
                // Constructor-style content such as the text of a Uri or BitmapImage element
                // arrives under the Initialization or PositionalParameters directive, so the
                // enclosing object type decides whether it is a link.
                if (member == XamlLanguage.Initialization || member == XamlLanguage.PositionalParameters)
                {
                    var owner = _objects.Count > 0 ? _objects.Peek()?.UnderlyingType : null;
                    return owner != null && (IsUriValueType(owner) || owner == typeof(System.Windows.Media.Imaging.BitmapImage));
                }

                if (member.IsDirective)
                    return false;
                // A member counts as a link either by its name or by its declared type, so a
                // link-typed property whose name is not listed is still checked.
                return UriMemberNames.Contains(member.Name) || IsUriValueType(member.Type?.UnderlyingType);
            }
            /// <summary>
            /// Проверка типов данных в XAML-документе, содержащих URL-ссылку.
            /// </summary>
            /// <param name="type">Тип данных XAML-объекта.</param>
            /// <returns>Признак наличия URL-ссылки в XAML-документе.</returns>
            private static bool IsUriValueType(Type type)
            {
                if (type == null)
                    return false;
                foreach (var uriType in UriValueTypes)
                    if (uriType.IsAssignableFrom(type))
                        return true;
                return false;
            }
            /// <summary>
            /// Генерация исключения об опасном или запрещенном элементе XAML-документа с указанием позиции в документе.
            /// </summary>
            /// <param name="message">Короткое сообщение с информацией о найденном опасном или запрещенном элементе
            /// в XAML-документе.</param>
            private void Fail(string message)
            {
                // The line and position are appended so that a rejected page can be traced back to
                // its markup.
                if (_inner.HasLineInfo)
                    message += $" (line {_inner.LineNumber}, position {_inner.LinePosition})";
                throw new UnsafeXamlException(message);
            }
        }
    }
}
