/*
 * Exception for import failures that can carry the import directory path and a recommendation text
 * next to the message. Only the parameterless constructor sets ImportDirectoryPath to empty. The
 * message-only constructor leaves it null, and Recomendation stays null unless it is passed in.
 */
using System;

namespace Welletec.Pilot.Client.ProjectImport
{
    public class ImportException : Exception
    {
        public string ImportDirectoryPath { get; private set; }

        public string Recomendation { get; private set; }

        public ImportException()
        {
            ImportDirectoryPath = string.Empty;
        }

        public ImportException(string message) : 
            base(message)
        {
        }

        public ImportException(string message, string directoryPath) : 
            base(message)
        {
            ImportDirectoryPath  = directoryPath;
        }

        public ImportException(string message, string directoryPath, string recomendation) : 
            base(message)
        {
            ImportDirectoryPath = directoryPath;
            Recomendation = recomendation;
        }
    }
}
