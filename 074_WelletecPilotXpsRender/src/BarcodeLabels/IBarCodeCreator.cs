/*
 * Both methods return the same four-part tuple of string, Uri, Stream and int. One takes loose
 * string settings with two flags, the other a BarcodeDescription with a page size and an offset.
 */
using System;
using System.IO;
using System.Windows;
using Welletec.Pilot.XpsRender.Tools;

namespace Welletec.Pilot.XpsRender.BarcodeLabels
{
    public interface IBarCodeCreator
    {
        Tuple<string, Uri, Stream, int> GetBarcodeInPathes(string content, string offsetX, string offsetY,
            string barcodeHeight, string scale, bool showText, bool textOnly);
        Tuple<string, Uri, Stream, int> GetBarcodeForXps(BarcodeDescription barcode, Size pageSize, double offset);
    }
}
