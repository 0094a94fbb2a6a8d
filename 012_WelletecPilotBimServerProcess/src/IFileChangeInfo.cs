/*
 * Describes one version of a model file. It holds the current and previous file with their
 * timestamps, the version number, the source object, and the project, coordination model and model
 * part it belongs to.
 */
using System;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.BimServer.Process
{
    public interface IFileChangeInfo
    {
        INObject IfcObject { get; }
        int Version { get; }
        INFile IfcPreviousFile { get; }
        INFile IfcFile { get; }
        DateTime VersionTimestamp { get; }
        DateTime PreviousVersionTimestamp { get; }
        INObject Project { get; }
        INObject CoordinationModel { get; }
        INObject ModelPart { get; }
        string FileName { get; }
    }
}
