/*
 * Describes batch printing data that XmlSerializer turns into XML and back. PrintRules holds a
 * list of SavablePrintSettings, each a saved print configuration stored entirely as attributes.
 * BatchPrintTasks collects PrintTask records built from the print dialog's display parameters.
 * AddTask reads the chosen queue, page range and option flags from a BatchPrintDisplayParam and
 * appends one PrintTask. SerializeAndSaveTask writes the whole collection to a file, and
 * Deserialize reads one back. Equality on BatchPrintTasks compares tasks pair by pair in list
 * order and then the timestamp, so the same tasks in another order are unequal.
 */
using Welletec.Pilot.Client.Dialogs.BatchPrint;
using Welletec.Pilot.UpdateManager;
using Welletec.Pilot.XpsRender.Printer.Common;
using Welletec.Pilot.XpsRender.Printer.PrinterSettings;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Welletec.Pilot.Client.BatchPrinting
{
    /// <summary>
    /// Root object for a serialized list of saved print settings; Rules is a collection, so
    /// XmlSerializer writes it as child elements rather than as an attribute.
    /// </summary>
    public class PrintRules
    {
        public List<SavablePrintSettings> Rules { get; set; }
    }

    /// <summary>
    /// One saved print configuration. Every property carries XmlAttribute, so each must be a simple
    /// type; a null string property is left out of the XML and reads back as null.
    /// </summary>
    public class SavablePrintSettings
    {
        [XmlAttribute]
        public bool IsEnabled { get; set; }

        [XmlAttribute]
        public bool IsCustom { get; set; }

        /// <summary>
        /// Stored as attribute text, so XmlSerializer escapes any markup characters on write and
        /// restores them on read.
        /// </summary>
        [XmlAttribute]
        public string UserPrintTicketStream { get; set; }

        [XmlAttribute]
        public string FirstPageFormat { get; set; }

        [XmlAttribute]
        public int Width { get; set; }

        [XmlAttribute]
        public int Height { get; set; }

        [XmlAttribute]
        public string PrinterFullName { get; set; }

        [XmlAttribute]
        public string SettingsString { get; set; }

        [XmlAttribute]
        public bool NeedFitToPaper { get; set; }

        [XmlAttribute]
        public bool NeedAutoRotateAndCenter { get; set; }

        [XmlAttribute]
        public bool NeedAutoSelectPaperSource { get; set; }

        [XmlAttribute]
        public bool NeedPrintAsImage { get; set; }

        [XmlAttribute]
        public string SelectedQuality { get; set; }

        [XmlAttribute]
        public int CopyCount { get; set; }
        
        [XmlAttribute]
        public string Name { get; set; }
        [XmlAttribute]
        public Guid Id { get; set; }
    }

    /// <summary>
    /// The parameterless constructor is the one XmlSerializer calls on read; it sets Time to now,
    /// and the value from the file then overwrites it.
    /// </summary>
    public class BatchPrintTasks
    {
        /// <summary>
        /// Time is a writable public field, so XmlSerializer writes and reads it back; the readonly
        /// Tasks list is filled in place.
        /// </summary>
        [XmlAttribute] public DateTime Time;
        public readonly List<PrintTask> Tasks = new List<PrintTask>();

        public BatchPrintTasks()
        {
            Time = DateTime.Now;
        }

        public BatchPrintTasks(DateTime dateTime)
        {
            Time = dateTime;
        }


        /// <summary>
        /// Builds one PrintTask from the dialog parameters and appends it, so tasks keep the order
        /// of the AddTask calls. param, its PrintUserControlModel, PrintSettings and Doc.Object
        /// must be non-null, or a NullReferenceException is thrown.
        /// </summary>
        public void AddTask(BatchPrintDisplayParam param)
        {
            // Stays null when no print queue is selected, and a null attribute is then omitted
            // from the XML.
            string ticketString = null;
            if (param.PrintUserControlModel.PrintSettings.CurrentPrintQueue != null)
            {
                var stream = param.PrintUserControlModel.PrintSettings.CurrentPrintQueue.UserPrintTicket.GetXmlStream();
                // Rewinds to the start so ReadToEnd returns the whole ticket wherever the stream's
                // position was left.
                stream.Position = 0;
                // Encoding comes from a byte order mark if present, otherwise UTF-8; disposing the
                // reader also closes the ticket stream.
                using (var reader = new StreamReader(stream, detectEncodingFromByteOrderMarks: true))
                {
                    ticketString = reader.ReadToEnd();
                }
            }
            var settings = param.PrintUserControlModel.PrintSettings;

            // PrintAllPages and PrintRange are each true only for their own PrintPageRange value,
            // so any other selection leaves both false. Unset nullable option flags become false,
            // and both ObjectGuid and FileGuid take the document object's Id.
            var thisTask = new PrintTask
            {
                Status = param.Status,
                PrinterName = param.PrintUserControlModel.PrintSettings.PrinterFullName,
                ObjectGuid = param.Doc.Object.Id,
                FileGuid = param.Doc.Object.Id,
                PrintTicket = ticketString,
                PrintAllPages = param.PrintUserControlModel.PrintPageRangeSelection == PrintPageRange.AllPages,
                PrintRange = param.PrintUserControlModel.PrintPageRangeSelection == PrintPageRange.UserPages,
                Range = settings.UserPageRange,
                FitToPage = settings.NeedFitToPaper ?? false,
                RotateAndCentre = settings.NeedAutoRotateAndCenter ?? false,
                ChoosePaperSource = settings.NeedAutoSelectPaperSource ?? false,
                PrintAsImage = settings.NeedPrintAsImage ?? false,
                Quality = settings.SelectedQuality,
                CopyCount = settings.CopyCount,
                IsPrinted = param.IsPrinted
            };
            Tasks.Add(thisTask);
        }

        /// <summary>
        /// Writes the batch as XML, with Time and each task's fields as attributes. The file comes
        /// from FileSystemImpl.CreateFile, and the using block closes it even if serialization
        /// throws.
        /// </summary>
        public void SerializeAndSaveTask(string fileName)
        {
            using (var stream = new FileSystemImpl().CreateFile(fileName))
            {
                var serializer = new XmlSerializer(typeof(BatchPrintTasks));
                serializer.Serialize(stream, this);
            }
        }

        /// <summary>
        /// Reads a file written by SerializeAndSaveTask. FileMode.Open throws if the file does not
        /// exist, and malformed XML makes Deserialize throw InvalidOperationException.
        /// </summary>
        public static BatchPrintTasks Deserialize(string fileName)
        {
            var serializer = new XmlSerializer(typeof(BatchPrintTasks));
            using (var fileStream = File.Open(fileName, FileMode.Open))
            {
                return serializer.Deserialize(fileStream) as BatchPrintTasks;
            }
        }

        /// <summary>
        /// Checks task counts first, then each task at the same index, then Time. A mismatching
        /// task does not stop the loop, but the result is still false. DateTime.Equals compares
        /// ticks only, so a differing Kind is ignored.
        /// </summary>
        protected bool Equals(BatchPrintTasks other)
        {
            var count = true;
            if (other.Tasks.Count != Tasks.Count)
                return false;
            for (int i = 0; i < Tasks.Count; i++)
            {
                if (!Tasks[i].Equals(other.Tasks[i]))
                    count = false;
            }
            return count && Time.Equals(other.Time);
        }

        /// <summary>
        /// Requires the exact same runtime type, so an instance of a derived class never equals a
        /// BatchPrintTasks.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((BatchPrintTasks)obj);
        }

        public override int GetHashCode()
        {
            // Combines the hash of the Tasks list object with Time's hash; multiplying by 397
            // spreads the bits before the XOR.
            return ((Tasks != null ? Tasks.GetHashCode() : 0) * 397) ^ Time.GetHashCode();
        }
    }
    /// <summary>
    /// One queued print job held as flat public fields. XmlSerializer reads and writes them as
    /// attributes; [Serializable] plays no part in that XML.
    /// </summary>
    [Serializable]
    public class PrintTask
    {
        [XmlAttribute] public string Status;
        [XmlAttribute] public Guid ObjectGuid;
        [XmlAttribute] public Guid FileGuid;
        [XmlAttribute] public string PrinterName;
        [XmlAttribute] public string PrintTicket;
        [XmlAttribute] public bool IsPrinted;
        [XmlAttribute] public bool PrintAllPages;
        [XmlAttribute] public bool PrintRange;
        [XmlAttribute] public string Range;
        [XmlAttribute] public bool FitToPage;
        [XmlAttribute] public bool RotateAndCentre;
        [XmlAttribute] public bool ChoosePaperSource;
        [XmlAttribute] public bool PrintAsImage;
        [XmlAttribute] public string Quality;
        [XmlAttribute] public int CopyCount;

        /// <summary>
        /// Compares every field. Strings use ordinal string.Equals, under which two nulls are
        /// equal. other must not be null, and the public Equals ensures this.
        /// </summary>
        protected bool Equals(PrintTask other)
        {
            return string.Equals(PrinterName, other.PrinterName) &&
                   string.Equals(PrintTicket, other.PrintTicket) &&
                   string.Equals(Status, other.Status) &&
                   ObjectGuid.Equals(other.ObjectGuid) &&
                   FileGuid.Equals(other.FileGuid) &&
                   PrintAllPages.Equals(other.PrintAllPages) &&
                   PrintRange.Equals(other.PrintRange) &&
                   string.Equals(Range, other.Range) &&
                   FitToPage.Equals(other.FitToPage) &&
                   RotateAndCentre.Equals(other.RotateAndCentre) &&
                   ChoosePaperSource.Equals(other.ChoosePaperSource) &&
                   PrintAsImage.Equals(other.PrintAsImage) &&
                   string.Equals(Quality, other.Quality) && CopyCount == other.CopyCount && IsPrinted.Equals(other.IsPrinted);
        }

        /// <summary>
        /// unchecked lets the repeated multiply by 397 wrap around instead of throwing in a checked
        /// build. Each field compared in Equals feeds in, with null strings counted as 0, so equal
        /// tasks get equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = (Status != null ? Status.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ ObjectGuid.GetHashCode();
                hashCode = (hashCode * 397) ^ FileGuid.GetHashCode();
                hashCode = (hashCode * 397) ^ (PrintTicket != null ? PrintTicket.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (PrinterName != null ? PrinterName.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ PrintAllPages.GetHashCode();
                hashCode = (hashCode * 397) ^ PrintRange.GetHashCode();
                hashCode = (hashCode * 397) ^ (Range != null ? Range.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ FitToPage.GetHashCode();
                hashCode = (hashCode * 397) ^ RotateAndCentre.GetHashCode();
                hashCode = (hashCode * 397) ^ ChoosePaperSource.GetHashCode();
                hashCode = (hashCode * 397) ^ PrintAsImage.GetHashCode();
                hashCode = (hashCode * 397) ^ (Quality != null ? Quality.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ CopyCount;
                hashCode = (hashCode * 397) ^ IsPrinted.GetHashCode();
                return hashCode;
            }
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((PrintTask)obj);
        }
    }
}
