using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.BimConverters.Core
{
    /// <summary>
    /// A converter plug-in (MEF export) that turns source files of other formats into IFC: the
    /// rules (file extensions and changes) it converts on, the settings it offers, and the
    /// conversion itself, which returns the path of the IFC file made.
    /// </summary>
    public interface IConverterToIfc : IDisposable
    {
        string Name { get; }

        IEnumerable<DRule> Rules { get; }

        IEnumerable<ConverterSettingDescriptor> Settings { get; }

        /// <summary>Whether the program the converter drives is installed on this machine.</summary>
        bool IsConverterInstalled();

        void Initialize();

        string Convert(ConverterRequest request);
    }

    /// <summary>A setting a converter offers (its name, title and description shown to the user).</summary>
    public class ConverterSettingDescriptor
    {
        public string Name { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }
    }

    /// <summary>What to convert: the source file's path.</summary>
    public class ConverterRequest
    {
        public string Path { get; set; }
    }
}
