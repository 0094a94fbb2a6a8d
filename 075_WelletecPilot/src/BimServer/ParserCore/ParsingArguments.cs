using System;
using System.IO;

namespace Welletec.Pilot.BimServer.ParserCore
{
    /// <summary>
    /// What a parser is given to parse: the source file, the previous file (incremental load), the
    /// model part and the folder of its search index. The file processor fills it with the
    /// With... calls and chooses the kind for its parser.
    /// </summary>
    public abstract class ParsingArguments
    {
        public string FilePath { get; private set; }
        public string PreviousFilePath { get; private set; }
        public string FileName { get; private set; }
        public Guid FileId { get; private set; }
        public DateTime Revision { get; private set; }
        public Guid ModelPartId { get; private set; }
        public string ModelPartName { get; private set; }
        public string IndexDirectory { get; private set; }

        public ParsingArguments WithFilePath(string filePath)
        {
            FilePath = filePath;
            return this;
        }

        public ParsingArguments WithPreviousFilePath(string previousFilePath)
        {
            PreviousFilePath = previousFilePath;
            return this;
        }

        public ParsingArguments WithFileName(string fileName)
        {
            FileName = fileName;
            return this;
        }

        public ParsingArguments WithFileId(Guid fileId)
        {
            FileId = fileId;
            return this;
        }

        public ParsingArguments WithRevision(DateTime revision)
        {
            Revision = revision;
            return this;
        }

        public ParsingArguments WithModelPartId(Guid modelPartId)
        {
            ModelPartId = modelPartId;
            return this;
        }

        public ParsingArguments WithModelPartName(string modelPartName)
        {
            ModelPartName = modelPartName;
            return this;
        }

        /// <summary>
        /// The folder is made here: the search indexer writes into it and needs it to exist.
        /// </summary>
        public ParsingArguments WithIndexDirectory(string indexDirectory)
        {
            IndexDirectory = indexDirectory;
            Directory.CreateDirectory(indexDirectory);
            return this;
        }
    }

    /// <summary>Arguments of a file parsed on its own (point clouds).</summary>
    public class BaseParsingArguments : ParsingArguments
    {
    }

    /// <summary>Arguments of an IFC file.</summary>
    public class IfcParsingArguments : BaseParsingArguments
    {
    }

    /// <summary>Arguments of another 3D format read by the geometry kernel.</summary>
    public class Other3dModelParsingArguments : BaseParsingArguments
    {
    }
}
