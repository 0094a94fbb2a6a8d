/*
 * Converts an email input to an XPS output through HTML renderers, returns source files and
 * attributes as out parameters, and decides whether HTML body rendering is needed.
 */
using System.Collections.Generic;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.Client.AutoImport
{
    public interface IEmailConverter
    {
        void ConvertEmaillToXps(string emailSetting, string input, string output, List<IHtmlRenderer> emlRenderers, out List<string> sourceFiles, out Dictionary<string, string> attributes);
        bool IsHtmlBodyRenderNeeded(string projectInfoMap);
    }
}
