/*
 * Writes fixed blocks of lines to a log4net logger. AddHeader opens a section with two blank
 * lines, the given title, a dash rule and an "[Old]-[New]" caption that matches the id pairs
 * logged after it.
 */
namespace Welletec.Pilot.Converter.Tools
{
    using System;

    using log4net;

    internal static class LogExtensions
    {
        public static void AddHeader(this ILog logger, string header)
        {
            logger.InfoFormat("", Array.Empty<object>());
            logger.InfoFormat("", Array.Empty<object>());
            // The header is used as the format string, with an empty argument array.
            logger.InfoFormat(header, Array.Empty<object>());
            logger.InfoFormat("---------------", Array.Empty<object>());
            logger.InfoFormat("[Old]-[New]", Array.Empty<object>());
            logger.InfoFormat("", Array.Empty<object>());
        }

        public static void AddXmlHeader(this ILog logger)
        {
            logger.InfoFormat("header");
        }

        public static void AddXmlFooter(this ILog logger)
        {
            logger.InfoFormat("footer");
        }
    }
}
