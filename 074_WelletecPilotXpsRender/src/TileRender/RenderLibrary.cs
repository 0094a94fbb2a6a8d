/*
 * Declares P/Invoke bindings for a native rendering library, and a static constructor that loads
 * that library from a folder matching the process bitness before any binding is first called.
 * Every native entry point uses the cdecl convention and passes buffers, strings and handles as
 * IntPtr, so callers allocate, fill and release that unmanaged memory themselves. Results come
 * back through return values, ref/out parameters and caller-supplied error buffers with explicit
 * sizes. Many calls return a native handle that later calls take, and most have a close, free,
 * drop or end counterpart by name.
 */
using Welletec.Pilot.DataClasses;
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Welletec.Pilot.XpsRender.TileRender
{
    /// <summary>
    /// Holds no state of its own; the only runtime logic is the type initializer, which runs before
    /// the first call to any member here, so the library is loaded before the first native call.
    /// </summary>
    internal static class RenderLibrary
    {
        /// <summary>
        /// Serves both as the DllImport module name and as the file that the static constructor
        /// loads. Windows reuses an already-loaded module with the same file name, so the two uses
        /// must stay identical for the preload to take effect.
        /// </summary>
        private const string LM_RENDER_LIBRARY_FILE_NAME = "Welletec.Pilot.Render.dll";

        /// <summary>
        /// CharSet.Auto on Windows resolves to Unicode, so this binds to LoadLibraryW and marshals
        /// the path as UTF-16. SetLastError keeps the Win32 error code available through
        /// Marshal.GetLastWin32Error after the call.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern IntPtr LoadLibrary(string fileName);

        /// <summary>
        /// Takes the document bytes as an unmanaged pointer plus their length, and writes the page
        /// count back through the ref parameter. DocumentKind is marshalled as a 32-bit integer, so
        /// its enum values must match the constants the native side expects.
        /// </summary>
        [DllImport(LM_RENDER_LIBRARY_FILE_NAME, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr open_document_with_stream(IntPtr dataBuffer,
            [MarshalAs(UnmanagedType.I4)] int dataBufferSize, [MarshalAs(UnmanagedType.I4)]ref Int32 pages,
            [MarshalAs(UnmanagedType.I4)] DocumentKind documentKind,
            IntPtr errBuffer, [MarshalAs(UnmanagedType.I4)] int errBufferSize);

        /// <summary>
        /// Same shape as the unprotected open, with a password pointer and a needsPassword flag
        /// that the native side writes back as a 32-bit integer. The password is an IntPtr, so the
        /// caller chooses its encoding and owns its memory.
        /// </summary>
        [DllImport(LM_RENDER_LIBRARY_FILE_NAME, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr open_protected_document_with_stream(IntPtr dataBuffer,
            [MarshalAs(UnmanagedType.I4)] int dataBufferSize, [MarshalAs(UnmanagedType.I4)]ref Int32 pages,
            [MarshalAs(UnmanagedType.I4)] DocumentKind documentKind, IntPtr password,
            [MarshalAs(UnmanagedType.I4)] ref int needsPassword,
            IntPtr errBuffer, [MarshalAs(UnmanagedType.I4)] int errBufferSize);

        /// <summary>
        /// Takes the handle returned by one of the open calls. Calling any other entry point with
        /// that handle afterwards would hand the native side a pointer it has been asked to close.
        /// </summary>
        [DllImport(LM_RENDER_LIBRARY_FILE_NAME, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern void close_document(IntPtr appPtr);

        /// <summary>
        /// Needs both the document handle and the page handle returned by open_page.
        /// </summary>
        [DllImport(LM_RENDER_LIBRARY_FILE_NAME, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern void close_page(IntPtr appPtr, IntPtr pagePtr);

        /// <summary>
        /// Writes the page width and height back through the ref parameters as 32-bit integers. The
        /// skipText argument is a plain int flag, not a marshalled bool.
        /// </summary>
        [DllImport(LM_RENDER_LIBRARY_FILE_NAME, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr open_page(IntPtr appPtr, [MarshalAs(UnmanagedType.I4)] int pagenum,
            [MarshalAs(UnmanagedType.I4)] ref Int32 pageWidth, [MarshalAs(UnmanagedType.I4)] ref Int32 pageHeight,
            IntPtr errBuffer, [MarshalAs(UnmanagedType.I4)] int errBufferSize,
            [MarshalAs(UnmanagedType.I4)] int skipText);

        /// <summary>
        /// Reports a page's size by page number alone, without returning a page handle that would
        /// need closing.
        /// </summary>
        [DllImport(LM_RENDER_LIBRARY_FILE_NAME, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern void load_page_size(IntPtr appPtr, [MarshalAs(UnmanagedType.I4)] int pagenum,
            [MarshalAs(UnmanagedType.I4)] ref Int32 pageWidth, [MarshalAs(UnmanagedType.I4)] ref Int32 pageHeight,
            IntPtr errBuffer, [MarshalAs(UnmanagedType.I4)] int errBufferSize);

        /// <summary>
        /// Writes pixels into imgBuffer, which the caller owns and must keep valid and unmoved for
        /// the whole call. left and top give the tile origin at the given scale, and cookie is
        /// passed through as an opaque pointer.
        /// </summary>
        [DllImport(LM_RENDER_LIBRARY_FILE_NAME, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern int render_tile(IntPtr imgBuffer, IntPtr pagePtr, [MarshalAs(UnmanagedType.R4)] float scale,
            [MarshalAs(UnmanagedType.I4)] int left, [MarshalAs(UnmanagedType.I4)] int top,
            [MarshalAs(UnmanagedType.I4)] int tileWidth, [MarshalAs(UnmanagedType.I4)] int tileHeight, IntPtr cookie);

        /// <summary>
        /// Same parameters as render_tile, so callers can switch between the screen and printing
        /// variants without changing their argument setup.
        /// </summary>
        [DllImport(LM_RENDER_LIBRARY_FILE_NAME, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern int render_tile_for_printing(IntPtr imgBuffer, IntPtr pagePtr, [MarshalAs(UnmanagedType.R4)] float scale,
            [MarshalAs(UnmanagedType.I4)] int left, [MarshalAs(UnmanagedType.I4)] int top,
            [MarshalAs(UnmanagedType.I4)] int tileWidth, [MarshalAs(UnmanagedType.I4)] int tileHeight, IntPtr cookie);

        /// <summary>
        /// Unlike the tile variants, takes no left, top or cookie, only a size.
        /// </summary>
        [DllImport(LM_RENDER_LIBRARY_FILE_NAME, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern int render_page(IntPtr imgBuffer, IntPtr pagePtr, [MarshalAs(UnmanagedType.R4)] float scale,
            [MarshalAs(UnmanagedType.I4)] int tileWidth, [MarshalAs(UnmanagedType.I4)] int tileHeight);

        /// <summary>
        /// Starts a job from an open page and a requested resolution. The resolution actually
        /// chosen and a second flag come back through the ref integers, and the returned job handle
        /// feeds run_page_recognition and end_page_recognition.
        /// </summary>
        [DllImport(LM_RENDER_LIBRARY_FILE_NAME, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr begin_page_recognition(IntPtr appPtr, IntPtr pagePtr, [MarshalAs(UnmanagedType.I4)] int resolution,
            ref int outResolution, ref int outNothing, IntPtr errBuffer, [MarshalAs(UnmanagedType.I4)] int errBufferSize);

        /// <summary>
        /// Language and data directory are raw pointers, so the caller must marshal the strings and
        /// keep them alive for the call. cancel and outBounds are also caller-owned memory.
        /// </summary>
        [DllImport(LM_RENDER_LIBRARY_FILE_NAME, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr run_page_recognition(IntPtr jobPtr, IntPtr language, IntPtr dataDirectory, IntPtr cancel,
            IntPtr outBounds, IntPtr errBuffer, [MarshalAs(UnmanagedType.I4)] int errBufferSize);

        /// <summary>
        /// Returns a handle and writes a block count; the handle is meant for drop_recognized_text
        /// together with the same job handle.
        /// </summary>
        [DllImport(LM_RENDER_LIBRARY_FILE_NAME, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr attach_recognized_text(IntPtr jobPtr, IntPtr pagePtr, IntPtr textPtr, ref int outStextBlockCount);
        /// <summary>
        /// Takes both the job and the text handle, so it must run before end_page_recognition
        /// releases the job.
        /// </summary>
        [DllImport(LM_RENDER_LIBRARY_FILE_NAME, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern void drop_recognized_text(IntPtr jobPtr, IntPtr textPtr);

        /// <summary>
        /// Ends a job begun by begin_page_recognition.
        /// </summary>
        [DllImport(LM_RENDER_LIBRARY_FILE_NAME, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern void end_page_recognition(IntPtr jobPtr);

        /// <summary>
        /// texts and textCount describe a caller-owned array, and flags is passed through as a
        /// plain integer.
        /// </summary>
        [DllImport(LM_RENDER_LIBRARY_FILE_NAME, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr begin_table_hunt(IntPtr appPtr, IntPtr pagePtr, IntPtr texts, [MarshalAs(UnmanagedType.I4)] int textCount, [MarshalAs(UnmanagedType.I4)] int flags,
            IntPtr errBuffer, [MarshalAs(UnmanagedType.I4)] int errBufferSize);

        /// <summary>
        /// Returns a result handle that table_result_tables and table_result_chars read, and that
        /// free_table_result takes.
        /// </summary>
        [DllImport(LM_RENDER_LIBRARY_FILE_NAME, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr run_table_hunt(IntPtr jobPtr, IntPtr cancel, IntPtr errBuffer, [MarshalAs(UnmanagedType.I4)] int errBufferSize);

        /// <summary>
        /// Every output is an out parameter filled by the native side. The IntPtr outputs point
        /// into memory tied to resultPtr, so they are read before free_table_result is called.
        /// </summary>
        [DllImport(LM_RENDER_LIBRARY_FILE_NAME, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern void table_result_tables(IntPtr resultPtr, out IntPtr tableRects, out IntPtr tableGrids, out int tableCount,
            out IntPtr cells, out IntPtr cellRects, out int cellCount, out IntPtr text, out int textLength);

        /// <summary>
        /// Returns parallel arrays of characters and quads with one shared count.
        /// </summary>
        [DllImport(LM_RENDER_LIBRARY_FILE_NAME, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern void table_result_chars(IntPtr resultPtr, out IntPtr chars, out IntPtr quads, out int charCount);

        /// <summary>
        /// Takes the result handle from run_table_hunt; pointers obtained from it through the
        /// table_result calls refer to the result being freed.
        /// </summary>
        [DllImport(LM_RENDER_LIBRARY_FILE_NAME, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern void free_table_result(IntPtr resultPtr);

        /// <summary>
        /// Closes the job opened by begin_table_hunt.
        /// </summary>
        [DllImport(LM_RENDER_LIBRARY_FILE_NAME, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern void end_table_hunt(IntPtr jobPtr);

        /// <summary>
        /// Returns a geometry handle for page_geometry_data and free_page_geometry.
        /// </summary>
        [DllImport(LM_RENDER_LIBRARY_FILE_NAME, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr read_page_geometry(IntPtr appPtr, IntPtr pagePtr, IntPtr errBuffer, [MarshalAs(UnmanagedType.I4)] int errBufferSize);

        /// <summary>
        /// Segment and center pointers are paired with their own counts and refer to memory owned
        /// by geometryPtr.
        /// </summary>
        [DllImport(LM_RENDER_LIBRARY_FILE_NAME, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern void page_geometry_data(IntPtr geometryPtr, out IntPtr segments, out int segmentCount, out IntPtr centers, out int centerCount);

        /// <summary>
        /// Takes the handle from read_page_geometry; pointers read through page_geometry_data refer
        /// to the geometry being freed.
        /// </summary>
        [DllImport(LM_RENDER_LIBRARY_FILE_NAME, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern void free_page_geometry(IntPtr geometryPtr);

        /// <summary>
        /// Takes the full scaled page size rather than a tile rectangle; imgBuffer is caller-owned.
        /// </summary>
        [DllImport(LM_RENDER_LIBRARY_FILE_NAME, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern int render_page_for_printing(IntPtr imgBuffer, IntPtr pagePtr, [MarshalAs(UnmanagedType.R4)] float scale,
            [MarshalAs(UnmanagedType.I4)] int scaledPageWidth, [MarshalAs(UnmanagedType.I4)] int scaledPageHeight);

        /// <summary>
        /// Takes only the document handle and returns an int status.
        /// </summary>
        [DllImport(LM_RENDER_LIBRARY_FILE_NAME, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern int prepare_print_colors(IntPtr appPtr);

        /// <summary>
        /// Gives the upper bound for the index that get_layer and set_layer_visible take.
        /// </summary>
        [DllImport(LM_RENDER_LIBRARY_FILE_NAME, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern int count_layers(IntPtr appPtr);

        /// <summary>
        /// The name goes into a caller buffer of nameBufferSize; depth, kind, visible and locked
        /// come back as plain integers rather than enums or bools.
        /// </summary>
        [DllImport(LM_RENDER_LIBRARY_FILE_NAME, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern int get_layer(IntPtr appPtr, [MarshalAs(UnmanagedType.I4)] int index, IntPtr nameBuffer,
            [MarshalAs(UnmanagedType.I4)] int nameBufferSize, out int depth, out int kind, out int visible, out int locked);

        /// <summary>
        /// Visibility is passed as an int, not a marshalled bool; refresh_page_layers takes the
        /// same document together with a page handle.
        /// </summary>
        [DllImport(LM_RENDER_LIBRARY_FILE_NAME, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern int set_layer_visible(IntPtr appPtr, [MarshalAs(UnmanagedType.I4)] int index, [MarshalAs(UnmanagedType.I4)] int visible);

        /// <summary>
        /// Works on an already-open page, with the same skipText int flag as open_page.
        /// </summary>
        [DllImport(LM_RENDER_LIBRARY_FILE_NAME, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern int refresh_page_layers(IntPtr appPtr, IntPtr pagePtr, [MarshalAs(UnmanagedType.I4)] int skipText);

        /// <summary>
        /// outBounds is caller memory that the native side fills for the point x, y.
        /// </summary>
        [DllImport(LM_RENDER_LIBRARY_FILE_NAME, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern int get_page_image_bounds(IntPtr appPtr, IntPtr pagePtr, [MarshalAs(UnmanagedType.R4)] float x,
            [MarshalAs(UnmanagedType.R4)] float y, IntPtr outBounds);

        /// <summary>
        /// Returns a pixel pointer and writes its width and height; the caller releases it with
        /// free_page_image.
        /// </summary>
        [DllImport(LM_RENDER_LIBRARY_FILE_NAME, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr copy_page_image(IntPtr appPtr, IntPtr pagePtr, [MarshalAs(UnmanagedType.R4)] float x, [MarshalAs(UnmanagedType.R4)] float y,
            IntPtr crop, ref int outWidth, ref int outHeight, IntPtr errBuffer, [MarshalAs(UnmanagedType.I4)] int errBufferSize);

        /// <summary>
        /// Takes the pixel pointer returned by copy_page_image.
        /// </summary>
        [DllImport(LM_RENDER_LIBRARY_FILE_NAME, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern void free_page_image(IntPtr pixels);

        /// <summary>
        /// The returned handle is paired with drop_page_text on the same document handle.
        /// </summary>
        [DllImport(LM_RENDER_LIBRARY_FILE_NAME, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr attach_page_text(IntPtr appPtr, IntPtr pagePtr, IntPtr textPtr, ref int outStextBlockCount);

        /// <summary>
        /// Takes the text handle returned by attach_page_text.
        /// </summary>
        [DllImport(LM_RENDER_LIBRARY_FILE_NAME, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern void drop_page_text(IntPtr appPtr, IntPtr textPtr);

        /// <summary>
        /// Returns a structured text page handle used by hit_test_text, the highlight and copy
        /// calls, and snap_selection.
        /// </summary>
        [DllImport(LM_RENDER_LIBRARY_FILE_NAME, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr open_stext_page(IntPtr appPtr, IntPtr pagePtr, ref int outStextBlockCount);

        /// <summary>
        /// Coordinates are 32-bit floats in the same space as the selection calls.
        /// </summary>
        [DllImport(LM_RENDER_LIBRARY_FILE_NAME, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern int hit_test_text(IntPtr sTextPagePtr, float x, float y);

        /// <summary>
        /// Writes up to quadsCount quads into caller memory; the int result is returned to the
        /// caller.
        /// </summary>
        [DllImport(LM_RENDER_LIBRARY_FILE_NAME, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern int highlight_selection(IntPtr appPtr, IntPtr sTextPagePtr, float x1, float y1, float x2, float y2, IntPtr quads, int quadsCount);

        /// <summary>
        /// Same contract as highlight_selection, with the two points read as a rectangle's corners
        /// per the parameter names.
        /// </summary>
        [DllImport(LM_RENDER_LIBRARY_FILE_NAME, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern int highlight_area(IntPtr appPtr, IntPtr sTextPagePtr, float x0, float y0, float x1, float y1, IntPtr quads, int quadsCount);

        /// <summary>
        /// Returns nothing; the int clrf flag is passed straight through.
        /// </summary>
        [DllImport(LM_RENDER_LIBRARY_FILE_NAME, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern void copy_area(IntPtr appPtr, IntPtr sTextPagePtr, float x0, float y0, float x1, float y1, int clrf);

        /// <summary>
        /// Takes the same two-point arguments as highlight_selection, so a selection can be
        /// highlighted and copied with the same values.
        /// </summary>
        [DllImport(LM_RENDER_LIBRARY_FILE_NAME, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern void copy_selection(IntPtr appPtr, IntPtr sTextPagePtr, float x1, float y1, float x2, float y2, int clrf);

        /// <summary>
        /// Returns a Quad2D by value and writes two Point2D values, so both structs must match the
        /// native layout exactly.
        /// </summary>
        [DllImport(LM_RENDER_LIBRARY_FILE_NAME, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern Quad2D snap_selection(IntPtr appPtr, IntPtr sTextPagePtr, float x, float y, ref Point2D outA, ref Point2D outB);

        /// <summary>
        /// Returns an outline handle meant for drop_outline with the same document handle.
        /// </summary>
        [DllImport(LM_RENDER_LIBRARY_FILE_NAME, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr load_outline(IntPtr appPtr);

        /// <summary>
        /// Takes the handle returned by load_outline.
        /// </summary>
        [DllImport(LM_RENDER_LIBRARY_FILE_NAME, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern void drop_outline(IntPtr appPtr, IntPtr outlinePtr);

        /// <summary>
        /// Reads one block handle into scalar outputs; the line count sizes the buffer passed to
        /// get_stext_lines.
        /// </summary>
        [DllImport(LM_RENDER_LIBRARY_FILE_NAME, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 get_stext_block(IntPtr block, ref Int32 outType,
            [MarshalAs(UnmanagedType.R4)] ref float outX0, [MarshalAs(UnmanagedType.R4)] ref float outY0, [MarshalAs(UnmanagedType.R4)] ref float outX1, [MarshalAs(UnmanagedType.R4)] ref float outY1, ref int outLineCount);
        /// <summary>
        /// outLines must be caller memory large enough for the line count that get_stext_block
        /// reported.
        /// </summary>
        [DllImport(LM_RENDER_LIBRARY_FILE_NAME, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 get_stext_lines(IntPtr block, IntPtr outLines);
        /// <summary>
        /// Returns a line's bounds, its origin x and y, and the character count that sizes the
        /// buffer for get_stext_chars.
        /// </summary>
        [DllImport(LM_RENDER_LIBRARY_FILE_NAME, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 get_stext_line(IntPtr line, ref Int32 outWmode,
            [MarshalAs(UnmanagedType.R4)] ref float outX0, [MarshalAs(UnmanagedType.R4)] ref float outY0, [MarshalAs(UnmanagedType.R4)] ref float outX1, [MarshalAs(UnmanagedType.R4)] ref float outY1, [MarshalAs(UnmanagedType.R4)] ref float outX, [MarshalAs(UnmanagedType.R4)] ref float outY, ref int outCharCount);
        /// <summary>
        /// outChars must hold the character count reported by get_stext_line.
        /// </summary>
        [DllImport(LM_RENDER_LIBRARY_FILE_NAME, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 get_stext_chars(IntPtr line, IntPtr outChars);

        /// <summary>
        /// Returns the code point, color, origin, size and the four corners of the character quad,
        /// in the order lower-left, upper-left, upper-right, lower-right.
        /// </summary>
        [DllImport(LM_RENDER_LIBRARY_FILE_NAME, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 get_stext_char(IntPtr character, ref Int32 outC, ref Int32 outColor, [MarshalAs(UnmanagedType.R4)] ref float outOriginX, [MarshalAs(UnmanagedType.R4)] ref float outOriginY,
            [MarshalAs(UnmanagedType.R4)] ref float outSize, [MarshalAs(UnmanagedType.R4)] ref float outLlX, [MarshalAs(UnmanagedType.R4)] ref float outLlY, [MarshalAs(UnmanagedType.R4)] ref float outUlX,
            [MarshalAs(UnmanagedType.R4)] ref float outUlY, [MarshalAs(UnmanagedType.R4)] ref float outUrX, [MarshalAs(UnmanagedType.R4)] ref float outUrY, [MarshalAs(UnmanagedType.R4)] ref float outLrX,
            [MarshalAs(UnmanagedType.R4)] ref float outLrY);

        /// <summary>
        /// Fills a caller array of block handles for a structured text page, which get_stext_block
        /// then reads one by one.
        /// </summary>
        [DllImport(LM_RENDER_LIBRARY_FILE_NAME, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 get_stext_blocks(IntPtr page, IntPtr outBlocks);

        /// <summary>
        /// uri_length gives the size of the out_uri buffer that the caller allocates, normally from
        /// the lengths that load_links reports.
        /// </summary>
        [DllImport(LM_RENDER_LIBRARY_FILE_NAME, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void load_link(IntPtr appPtr, IntPtr link, int uri_length,
            [MarshalAs(UnmanagedType.R4)] ref float out_x0, [MarshalAs(UnmanagedType.R4)] ref float out_y0, [MarshalAs(UnmanagedType.R4)] ref float out_x1, [MarshalAs(UnmanagedType.R4)] ref float out_y1, IntPtr out_uri,
            ref int out_is_external, ref int out_dest_type, [MarshalAs(UnmanagedType.R4)] ref float out_dest_x, [MarshalAs(UnmanagedType.R4)] ref float out_dest_y, [MarshalAs(UnmanagedType.R4)] ref float out_dest_w, [MarshalAs(UnmanagedType.R4)] ref float out_dest_h, [MarshalAs(UnmanagedType.R4)] ref float out_dest_zoom, ref int out_dest_page, ref int out_dest_chapter);
        /// <summary>
        /// Takes the first link returned by count_links.
        /// </summary>
        [DllImport(LM_RENDER_LIBRARY_FILE_NAME, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void drop_links(IntPtr appPtr, IntPtr firstLink);
        /// <summary>
        /// Walks from the first link and fills caller arrays of link handles and URI lengths.
        /// </summary>
        [DllImport(LM_RENDER_LIBRARY_FILE_NAME, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void load_links(IntPtr firstLink, IntPtr out_links, IntPtr out_uri_lengths);
        /// <summary>
        /// Returns the link count and writes the head link used by load_links and drop_links.
        /// </summary>
        [DllImport(LM_RENDER_LIBRARY_FILE_NAME, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 count_links(IntPtr appPtr, IntPtr page, ref IntPtr out_firstLink);
        /// <summary>
        /// Turns a chapter and page pair, such as the one load_link reports, into a single page
        /// number.
        /// </summary>
        [DllImport(LM_RENDER_LIBRARY_FILE_NAME, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 get_page_number(IntPtr appPtr, Int32 chapter, Int32 page);

        /// <summary>
        /// The count written here sizes the array passed to pdf_get_annots.
        /// </summary>
        [DllImport(LM_RENDER_LIBRARY_FILE_NAME, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 pdf_get_annot_count(IntPtr appPtr, IntPtr pagePtr, out int annotCount);

        /// <summary>
        /// outAnnots must hold as many handles as pdf_get_annot_count reported.
        /// </summary>
        [DllImport(LM_RENDER_LIBRARY_FILE_NAME, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 pdf_get_annots(IntPtr appPtr, IntPtr pagePtr, IntPtr outAnnots);

        /// <summary>
        /// FZRectangle crosses the boundary by value, so its layout must match the native
        /// rectangle.
        /// </summary>
        [DllImport(LM_RENDER_LIBRARY_FILE_NAME, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 pdf_annot_get_bounds(IntPtr appPtr, IntPtr annotPtr, out FZRectangle rect);

        /// <summary>
        /// Passes the rectangle by value; the int result is returned to the caller.
        /// </summary>
        [DllImport(LM_RENDER_LIBRARY_FILE_NAME, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 pdf_annot_set_bounds(IntPtr appPtr, IntPtr annotPtr, FZRectangle rect);

        /// <summary>
        /// Writes the identifier into a caller buffer of bufferSize.
        /// </summary>
        [DllImport(LM_RENDER_LIBRARY_FILE_NAME, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 pdf_annot_get_id(IntPtr appPtr, IntPtr annotPtr, IntPtr outId, Int32 bufferSize);

        /// <summary>
        /// Works on file paths rather than an open document, and the paths are IntPtr, so the
        /// caller marshals and frees them itself.
        /// </summary>
        [DllImport(LM_RENDER_LIBRARY_FILE_NAME, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 rotate_page(
            IntPtr inputPdfFilePath, IntPtr outputPdfFilePath, int pageToRotate, int rotateAngle);

        /// <summary>
        /// Reads the rotation of one page of an open document into an out integer.
        /// </summary>
        [DllImport(LM_RENDER_LIBRARY_FILE_NAME, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 pdf_get_page_rotation(IntPtr appPtr, int pageNumber, out int rotationAngle);

        /// <summary>
        /// Needs the page handle along with the annotation handle.
        /// </summary>
        [DllImport(LM_RENDER_LIBRARY_FILE_NAME, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 pdf_annot_delete(IntPtr appPtr, IntPtr pagePtr, IntPtr annotPtr);

        /// <summary>
        /// Runs once per AppDomain; an exception thrown here becomes a TypeInitializationException
        /// on this and every later use of the class.
        /// </summary>
        static RenderLibrary()
        {
            // Takes the folder of the assembly file, for example C:\App\bin\Lib.dll gives
            // C:\App\bin.
            string superDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // Without a directory there is no base for the bitness subfolder, so initialization
            // stops here.
            if (String.IsNullOrEmpty(superDir))
                throw new System.InvalidOperationException();

            string dllPath = GetRenderDllPath(superDir);

            // Falls back when the assembly sits somewhere other than the application base, for
            // example in a plugin folder.
            if (!File.Exists(dllPath))
            {
                // This second path is not checked for existence before it is passed on.
                dllPath = GetRenderDllPath(AppDomain.CurrentDomain.BaseDirectory);
            }

            // Loading by full path before the first native call lets the later DllImport lookups
            // by bare file name find the module already in the process. If nothing is loaded, the
            // first native call searches the default paths and can throw DllNotFoundException.
            LoadLibrary(dllPath);
        }

        /// <summary>
        /// Builds paths such as "&lt;directory&gt;\x64\Welletec.Pilot.Render.dll" in a 64-bit
        /// process and "&lt;directory&gt;\x86\..." in a 32-bit one. Loading the wrong bitness would
        /// fail with BadImageFormatException.
        /// </summary>
        private static string GetRenderDllPath(string directory)
        {
            // Relies on Path.Combine with three parts, so a directory with or without a trailing
            // separator produces the same result.
            return Path.Combine(directory, Environment.Is64BitProcess ? "x64" : "x86", LM_RENDER_LIBRARY_FILE_NAME);
        }
    }
}
