/*
 * Wraps another PfmFormatterOps and forwards each call to it, logging what happened to the log4net
 * logger named "VirtualDiskLog". Each method passes its arguments straight to the wrapped
 * instance, including ref parameters, so values the inner call writes back reach the caller
 * unchanged. Most methods then log an Info line built from the inputs and those written-back
 * values, and return the inner result code untouched. An exception from the inner call is logged
 * at Error level and rethrown. Two static helpers turn the integer codes into readable text for
 * the Info messages.
 */
using log4net;

namespace Welletec.Pilot.Client.ProjectFiles.VirtualFileSystem.Pismo
{
    public class PfmFormatterOpsLogger : PfmFormatterOps
    {
        /// <summary>
        /// The implementation that does all the real work; every method forwards here. The
        /// constructor stores whatever it is given without checking it.
        /// </summary>
        private readonly PfmFormatterOps _instance;

        /// <summary>
        /// log4net hands back the same logger for the same name, so any other code asking for
        /// "VirtualDiskLog" writes to the same appenders configured for it.
        /// </summary>
        private readonly ILog _logger = LogManager.GetLogger("VirtualDiskLog");

        public PfmFormatterOpsLogger(PfmFormatterOps instance)
        {
            // Only the wrapped instance is stored; the wrapper keeps no state of its own between
            // calls.
            _instance = instance;
        }

        public int Open(string[] nameParts,
                        int createFileType,
                        int createFileFlags,
                        long writeTime,
                        long newCreateOpenId,
                        int existingAccessLevel,
                        long newExistingOpenId,
                        ref bool existed,
                        ref PfmOpenAttribs openAttribs,
                        ref long parentFileId,
                        ref string endName)
        {
            try
            {
                // existed, openAttribs, parentFileId and endName are passed by ref, so whatever
                // the inner Open assigns to them is what the caller receives.
                var result = _instance.Open(nameParts, createFileType, createFileFlags, writeTime, newCreateOpenId, existingAccessLevel, newExistingOpenId, ref existed, ref openAttribs,
                        ref parentFileId, ref endName);
                // Logged after the call so that openAttribs.openId, existed and attribs.fileSize
                // show the values the inner Open produced. The path is rebuilt by joining
                // nameParts with a backslash, e.g. {"docs", "a.txt"} is logged as docs\a.txt.
                // createFileType and the result are shown as text through the helpers below.
                _logger.Info(string.Format("Open {0} {1} CreateMode: {2} existed: {3} Size: {4} Result: {5}", openAttribs.openId, string.Join("\\", nameParts), CreateFileTypeToString(createFileType), existed, openAttribs.attribs.fileSize, ResultToString(result)));
                return result;
            }
            catch (System.Exception e)
            {
                // The message is logged together with the exception object, so the appender can
                // record the stack trace. The bare throw on the next line rethrows the same
                // exception with its original stack. Every other method uses this same catch
                // pattern.
                _logger.Error(e.Message, e);
                throw;
            }
        }

        public int Replace(long targetOpenId,
                           long targetParentFileId,
                           string targetEndName,
                           int createFileFlags,
                           long writeTime,
                           long newCreateOpenId,
                           ref PfmOpenAttribs openAttribs)
        {
            try
            {
                // Only targetOpenId and the result go into the log; the name, flags and the
                // openAttribs written back are not recorded.
                var result = _instance.Replace(targetOpenId, targetParentFileId, targetEndName, createFileFlags, writeTime, newCreateOpenId, ref openAttribs);
                _logger.Info(string.Format("Replace {0} Result: {1}", targetOpenId, ResultToString(result)));
                return result;
            }
            catch (System.Exception e)
            {
                _logger.Error(e.Message, e);
                throw;
            }
        }

        public int Move(long sourceOpenId,
                        long sourceParentFileId,
                        string sourceEndName,
                        string[] targetNameParts,
                        bool deleteSource,
                        long writeTime,
                        int existingAccessLevel,
                        long newExistingOpenId,
                        ref bool existed,
                        ref PfmOpenAttribs openAttribs,
                        ref long parentFileId,
                        ref string endName)
        {
            try
            {
                // Arguments are forwarded in the same order, and the four ref values come back
                // from the inner Move to the caller.
                var result = _instance.Move(sourceOpenId, sourceParentFileId, sourceEndName, targetNameParts, deleteSource, writeTime, existingAccessLevel,
                                            newExistingOpenId,
                                            ref existed,
                                            ref openAttribs,
                                            ref parentFileId,
                                            ref endName);
                // The target path is joined with backslashes the same way Open does it. existed is
                // read after the call, so it shows the value the inner Move assigned.
                _logger.Info(string.Format("Move {0} to {1} Existed: {2} Result: {3}", sourceOpenId, string.Join("\\", targetNameParts), existed, ResultToString(result)));

                return result;
            }
            catch (System.Exception e)
            {
                _logger.Error(e.Message, e);
                throw;
            }
        }

        public int MoveReplace(long sourceOpenId,
                               long sourceParentFileId,
                               string sourceEndName,
                               long targetOpenId,
                               long targetParentFileId,
                               string targetEndName,
                               bool deleteSource,
                               long writeTime)
        {
            try
            {
                var result = _instance.MoveReplace(sourceOpenId, sourceParentFileId, sourceEndName, targetOpenId, targetParentFileId, targetEndName, deleteSource,
                                                   writeTime);
                // Both ids are logged, but not the parent ids, end names or the deleteSource flag.
                _logger.Info(string.Format("MoveReplace {0} to {1} Result: {2}", sourceOpenId, targetOpenId, ResultToString(result)));
                return result;
            }
            catch (System.Exception e)
            {
                _logger.Error(e.Message, e);
                throw;
            }
        }

        public int Delete(long openId, long parentFileId, string endName, long writeTime)
        {
            try
            {
                var result = _instance.Delete(openId, parentFileId, endName, writeTime);
                // The Info entry is written only when the inner Delete returns. If it throws, the
                // only trace is the Error entry from the catch.
                _logger.Info(string.Format("Delete {0} Result: {1}", openId, ResultToString(result)));
                return result;
            }
            catch (System.Exception e)
            {
                _logger.Error(e.Message, e);
                throw;
            }
        }

        public int Close(long openId, long openSequence)
        {
            try
            {
                var result = _instance.Close(openId, openSequence);
                // openSequence is logged after the result, so an entry reads like "Close 7 Result:
                // Success openSequence 3".
                _logger.Info(string.Format("Close {0} Result: {1} openSequence {2}", openId, ResultToString(result), openSequence));
                return result;
            }
            catch (System.Exception e)
            {
                _logger.Error(e.Message, e);
                throw;
            }
        }

        public int FlushFile(long openId,
                             int flushFlags,
                             int fileFlags,
                             int color,
                             long createTime,
                             long accessTime,
                             long writeTime,
                             long changeTime,
                             ref PfmOpenAttribs openAttribs)
        {
            try
            {
                // The time stamps and flags are forwarded but not logged; only the open id and the
                // result are recorded.
                var result = _instance.FlushFile(openId, flushFlags, fileFlags, color, createTime, accessTime, writeTime, changeTime, ref openAttribs);
                _logger.Info(string.Format("FlushFile {0} Result: {1}", openId, ResultToString(result)));
                return result;
            }
            catch (System.Exception e)
            {
                _logger.Error(e.Message, e);
                throw;
            }
        }

        public int List(long openId, long listId, PfmMarshallerListResult listResult)
        {
            try
            {
                // listResult is handed to the inner List as is. Entries the inner code adds to it
                // are not logged, only the open id and the result code.
                var result = _instance.List(openId, listId, listResult);
                _logger.Info(string.Format("List {0} Result {1}", openId, ResultToString(result)));
                return result;
            }
            catch (System.Exception e)
            {
                _logger.Error(e.Message, e);
                throw;
            }
        }

        public int ListEnd(long openId, long listId)
        {
            try
            {
                var result = _instance.ListEnd(openId, listId);
                _logger.Info(string.Format("ListEnd {0} Result: {1}", openId, ResultToString(result)));
                return result;
            }
            catch (System.Exception e)
            {
                _logger.Error(e.Message, e);
                throw;
            }
        }

        public int Read(long openId, long fileOffset, ref byte[] data, int requestedSize, ref int outActualSize)
        {
            try
            {
                // data is passed by ref, so the inner Read may fill it or replace the array, and
                // the caller sees that array.
                var result = _instance.Read(openId, fileOffset, ref data, requestedSize, ref outActualSize);
                // Both the requested and the actual size are logged. For example, requestedSize
                // 4096 with outActualSize set to 100 by the inner call gives "requested 4096
                // bytes, read 100 bytes".
                _logger.Info(string.Format("Read {0} with {1} offset, requested {2} bytes, read {3} bytes Result {4}", openId, fileOffset, requestedSize, outActualSize,
                                           ResultToString(result)));
                return result;
            }
            catch (System.Exception e)
            {
                _logger.Error(e.Message, e);
                throw;
            }
        }

        public int Write(long openId, long fileOffset, byte[] data, int requestedSize, ref int outActualSize)
        {
            try
            {
                var result = _instance.Write(openId, fileOffset, data, requestedSize, ref outActualSize);
                // outActualSize is filled by the inner Write but not logged. The "buffer size"
                // printed is requestedSize.
                _logger.Info(string.Format("Write {0} with {1} offset, buffer size {2} bytes, Result {3}", openId, fileOffset, requestedSize, ResultToString(result)));
                return result;
            }
            catch (System.Exception e)
            {
                _logger.Error(e.Message, e);
                throw;
            }
        }

        public int SetSize(long openId, long fileSize)
        {
            try
            {
                // fileSize appears in the log as the value asked for; the inner call's result
                // shows whether it was applied.
                var result = _instance.SetSize(openId, fileSize);
                _logger.Info(string.Format("SetSize {0} to {1} bytes Result: {2}", openId, fileSize, ResultToString(result)));
                return result;
            }
            catch (System.Exception e)
            {
                _logger.Error(e.Message, e);
                throw;
            }
        }

        public int Capacity(ref long totalCapacity, ref long availableCapacity)
        {
            try
            {
                // No Info entry for Capacity; it is logged only when the inner call throws.
                return _instance.Capacity(ref totalCapacity, ref availableCapacity);
            }
            catch (System.Exception e)
            {
                _logger.Error(e.Message, e);
                throw;
            }
        }

        public int FlushMedia(ref bool mediaClean)
        {
            try
            {
                // This entry is written before forwarding, so it appears even if the inner call
                // then throws. The result and mediaClean are not logged.
                _logger.Info("FlushMedia");
                return _instance.FlushMedia(ref mediaClean);
            }
            catch (System.Exception e)
            {
                _logger.Error(e.Message, e);
                throw;
            }
        }

        public int Control(long openId, int accessLevel, int controlCode, byte[] input, ref byte[] output, ref int outputSize)
        {
            try
            {
                // Control requests pass through without an Info entry. The output buffer and
                // outputSize come back by ref from the inner call.
                return _instance.Control(openId, accessLevel, controlCode, input, ref output, ref outputSize);
            }
            catch (System.Exception e)
            {
                _logger.Error(e.Message, e);
                throw;
            }
        }

        public int MediaInfo(long openId, ref PfmMediaInfo mediaInfo, ref string mediaLabel)
        {
            try
            {
                // MediaInfo and Access below behave like Capacity: they are logged only when an
                // exception occurs.
                return _instance.MediaInfo(openId, ref mediaInfo, ref mediaLabel);
            }
            catch (System.Exception e)
            {
                _logger.Error(e.Message, e);
                throw;
            }
        }

        public int Access(long openId, int accessLevel, ref PfmOpenAttribs openAttribs)
        {
            try
            {
                return _instance.Access(openId, accessLevel, ref openAttribs);
            }
            catch (System.Exception e)
            {
                _logger.Error(e.Message, e);
                throw;
            }
        }

        private static string CreateFileTypeToString(int fileType)
        {
            // Maps the createFileType value for the Open message: 0, 1 and 2 get names, and any
            // other value, e.g. 3 or -1, becomes "Unknown".
            switch (fileType)
            {
                case 0:
                    return "None";
                case 1:
                    return "File";
                case 2:
                    return "Folder";
                default:
                    return "Unknown";
            }
        }

        private static string ResultToString(int resultCode)
        {
            // Codes 0 through 19 get fixed names. Any other value, negative ones included, falls
            // to the default and keeps its number, e.g. 25 becomes "Unknown Error 25", so no code
            // is lost from the log.
            switch (resultCode)
            {
                case 0:
                    return "Success";

                case 1:
                    return "Disconnect";

                case 2:
                    return "Cancelled";

                case 3:
                    return "Unsupported";

                case 4:
                    return "Invalid";

                case 5:
                    return "Access Denied";

                case 6:
                    return "Out Of Memory";

                case 7:
                    return "Failed";

                case 8:
                    return "Not Found";

                case 9:
                    return "Parent Not Found";

                case 10:
                    return "Exists";

                case 11:
                    return "No Space";

                case 12:
                    return "Bad Name";

                case 13:
                    return "Not Empty";

                case 14:
                    return "End Of Data";

                case 15:
                    return "Not A File";

                case 16:
                    return "Deleted";

                case 17:
                    return "Data Corrupted";

                case 18:
                    return "Timeout";

                case 19:
                    return "Not A Folder";

                default:
                    // String concatenation formats the int here, so no format string is needed.
                    return "Unknown Error " + resultCode;
            }
        }
    }
}
