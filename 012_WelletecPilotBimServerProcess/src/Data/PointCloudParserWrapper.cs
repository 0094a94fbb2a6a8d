/*
 * Thin managed entry to native LAZ parsing: the constructor initializes the native library
 * resolver, ParseLazFile forwards paths, source id and optional progress callback to
 * IfcNativeMethods, and Dispose does nothing.
 */
using System;

namespace Welletec.Pilot.BimServer.Process.Data
{
    public class PointCloudParserWrapper : IPointCloudParser
    {
        public PointCloudParserWrapper()
        {
            NativeImportLibraryResolver.Init();
        }
        public void ParseLazFile(string sourceFilePath, string targetFilePath, Guid sourceId, ProgressCallback progressCallback = null)
        {
            IfcNativeMethods.ParseLazFile(sourceFilePath, targetFilePath, sourceId, progressCallback);
        }

        public void Dispose()
        {
            
        }
        }
}
