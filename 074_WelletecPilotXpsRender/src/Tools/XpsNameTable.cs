/*
 * An XmlNameTable preloaded with the XPS element names that the font patcher looks for. An
 * XmlTextReader built with this table returns the stored string instances, so each Is… check
 * compares the reader's LocalName by reference instead of by content. This is cheap per node, but
 * it only works for readers created with this same table instance.
 */
using System.Xml;

namespace Welletec.Pilot.XpsRender.Tools
{
    class XpsNameTable : NameTable
    {
        private string _fixedPage;
        private string _path;
        private string _glyphs;
        private string _canvas;
        private string _matrixTransform;
        private string _canvasRenderTransform;
        private string _glyphsRenderTransform;

        public XpsNameTable()
        {
            Init();
        }

        /// <summary>
        /// Public and also called by the constructor; calling it again re-adds the same strings,
        /// and NameTable.Add returns the instances already stored, so the fields keep the same
        /// references.
        /// </summary>
        public void Init()
        {
            _fixedPage = Add("FixedPage");
            _path = Add("Path");
            _glyphs = Add("Glyphs");
            _canvas = Add("Canvas");
            _matrixTransform = Add("MatrixTransform");
            // Property-element names such as Canvas.RenderTransform are stored as whole strings,
            // because that whole text is the reader's LocalName for such elements.
            _canvasRenderTransform = Add("Canvas.RenderTransform");
            _glyphsRenderTransform = Add("Glyphs.RenderTransform");
        }

        public bool IsFixedPage(XmlReader reader)
        {
            // Reference equality holds only if the reader took its names from this table; a reader
            // with another table makes every check false.
            return ReferenceEquals(_fixedPage, reader.LocalName);
        }

        public bool IsPath(XmlReader reader)
        {
            return ReferenceEquals(_path, reader.LocalName);
        }

        public bool IsGlyphs(XmlReader reader)
        {
            return ReferenceEquals(_glyphs, reader.LocalName);
        }

        public bool IsCanvas(XmlReader reader)
        {
            return ReferenceEquals(_canvas, reader.LocalName);
        }

        public bool IsMatrixTransform(XmlReader reader)
        {
            return ReferenceEquals(_matrixTransform, reader.LocalName);
        }

        public bool IsCanvasRenderTransform(XmlReader reader)
        {
            return ReferenceEquals(_canvasRenderTransform, reader.LocalName);
        }

        public bool IsGlyphsRenderTransform(XmlReader reader)
        {
            return ReferenceEquals(_glyphsRenderTransform, reader.LocalName);
        }
    }
}
