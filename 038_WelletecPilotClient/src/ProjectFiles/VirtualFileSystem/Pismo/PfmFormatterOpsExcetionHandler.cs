/*
 * Wraps another formatter-operations implementation so that no exception escapes its file system
 * callbacks. Every method forwards all arguments, including ref parameters, unchanged to the
 * wrapped instance and returns its status code. If that call throws any exception, the exception
 * is discarded and PfmError.failed is returned instead. The wrapped instance is the only state, so
 * the wrapper adds no ordering rules of its own.
 */
using System;

namespace Welletec.Pilot.Client.ProjectFiles.VirtualFileSystem.Pismo
{
    public class PfmFormatterOpsExcetionHandler : PfmFormatterOps
    {
        /// <summary>
        /// No null check is made; with a null instance every call throws NullReferenceException
        /// inside the try and therefore returns PfmError.failed.
        /// </summary>
        private readonly PfmFormatterOps _instance;

        public PfmFormatterOpsExcetionHandler(PfmFormatterOps instance)
        {
            _instance = instance;
        }

        /// <summary>
        /// The ref outputs existed, openAttribs, parentFileId and endName go straight through, so
        /// values the inner call assigned before throwing stay visible to the caller alongside the
        /// failure code.
        /// </summary>
        public int Open(string[] nameParts, int createFileType, int createFileFlags, long writeTime, long newCreateOpenId, int existingAccessLevel, long newExistingOpenId, ref bool existed, ref PfmOpenAttribs openAttribs, ref long parentFileId, ref string endName)
        {
            try
            {
                return _instance.Open(nameParts, createFileType, createFileFlags, writeTime, newCreateOpenId, existingAccessLevel, newExistingOpenId, ref existed,
                    ref openAttribs, ref parentFileId, ref endName);
            }
            catch (Exception)
            {
                // Catches every exception type and neither logs nor rethrows it, so the caller
                // learns only that the operation failed.
                return PfmError.failed;
            }
        }

        /// <summary>
        /// openAttribs is passed by ref; any fields set before an exception remain set when
        /// PfmError.failed comes back.
        /// </summary>
        public int Replace(long targetOpenId, long targetParentFileId, string targetEndName, int createFileFlags, long writeTime, long newCreateOpenId, ref PfmOpenAttribs openAttribs)
        {
            try
            {
                return _instance.Replace(targetOpenId, targetParentFileId, targetEndName, createFileFlags, writeTime, newCreateOpenId, ref openAttribs);
            }
            catch (Exception)
            {
                return PfmError.failed;
            }
        }

        /// <summary>
        /// As with Open, the four ref outputs may hold partial results if the inner move throws
        /// part way.
        /// </summary>
        public int Move(long sourceOpenId, long sourceParentFileId, string sourceEndName, string[] targetNameParts, bool deleteSource, long writeTime, int existingAccessLevel, long newExistingOpenId, ref bool existed, ref PfmOpenAttribs openAttribs, ref long parentFileId, ref string endName)
        {
            try
            {
                return _instance.Move(sourceOpenId, sourceParentFileId, sourceEndName, targetNameParts, deleteSource, writeTime, existingAccessLevel, newExistingOpenId, ref existed, ref openAttribs, ref parentFileId, ref endName);
            }
            catch (Exception)
            {
                return PfmError.failed;
            }
        }

        /// <summary>
        /// No ref parameters, so on failure the caller receives only the status code.
        /// </summary>
        public int MoveReplace(long sourceOpenId, long sourceParentFileId, string sourceEndName, long targetOpenId, long targetParentFileId, string targetEndName, bool deleteSource, long writeTime)
        {
            try
            {
                return _instance.MoveReplace(sourceOpenId, sourceParentFileId, sourceEndName, targetOpenId,
                    targetParentFileId, targetEndName, deleteSource, writeTime);
            }
            catch (Exception)
            {
                return PfmError.failed;
            }
        }

        /// <summary>
        /// Deletion failures of any kind collapse to the same failure code.
        /// </summary>
        public int Delete(long openId, long parentFileId, string endName, long writeTime)
        {
            try
            {
                return _instance.Delete(openId, parentFileId, endName, writeTime);
            }
            catch (Exception)
            {
                return PfmError.failed;
            }
        }

        /// <summary>
        /// A throwing close reports failure; whatever the inner call already changed before
        /// throwing is not undone here.
        /// </summary>
        public int Close(long openId, long openSequence)
        {
            try
            {
                return _instance.Close(openId, openSequence);
            }
            catch (Exception)
            {
                return PfmError.failed;
            }
        }

        /// <summary>
        /// openAttribs may be partly updated by the inner flush when an exception turns the result
        /// into a failure.
        /// </summary>
        public int FlushFile(long openId, int flushFlags, int fileFlags, int color, long createTime, long accessTime, long writeTime, long changeTime, ref PfmOpenAttribs openAttribs)
        {
            try
            {
                return _instance.FlushFile(openId, flushFlags, fileFlags, color, createTime, accessTime, writeTime, changeTime, ref openAttribs);
            }
            catch (Exception)
            {
                return PfmError.failed;
            }
        }

        /// <summary>
        /// listResult is an object reference, so entries the inner call added before throwing stay
        /// in it.
        /// </summary>
        public int List(long openId, long listId, PfmMarshallerListResult listResult)
        {
            try
            {
                return _instance.List(openId, listId, listResult);
            }
            catch (Exception)
            {
                return PfmError.failed;
            }
        }

        /// <summary>
        /// Ends the listing identified by openId and listId, with the same failure mapping.
        /// </summary>
        public int ListEnd(long openId, long listId)
        {
            try
            {
                return _instance.ListEnd(openId, listId);
            }
            catch (Exception)
            {
                return PfmError.failed;
            }
        }

        /// <summary>
        /// data is passed by ref, so the inner call may replace the array; that replacement and
        /// outActualSize remain as the inner call left them, even on failure.
        /// </summary>
        public int Read(long openId, long fileOffset, ref byte[] data, int requestedSize, ref int outActualSize)
        {
            try
            {
                return _instance.Read(openId, fileOffset, ref data, requestedSize, ref outActualSize);
            }
            catch (Exception)
            {
                return PfmError.failed;
            }
        }

        /// <summary>
        /// Only outActualSize is returned by ref; data itself is not reassigned here.
        /// </summary>
        public int Write(long openId, long fileOffset, byte[] data, int requestedSize, ref int outActualSize)
        {
            try
            {
                return _instance.Write(openId, fileOffset, data, requestedSize, ref outActualSize);
            }
            catch (Exception)
            {
                return PfmError.failed;
            }
        }

        /// <summary>
        /// Resizing failures from any cause come back as the generic failure code.
        /// </summary>
        public int SetSize(long openId, long fileSize)
        {
            try
            {
                return _instance.SetSize(openId, fileSize);
            }
            catch (Exception)
            {
                return PfmError.failed;
            }
        }

        /// <summary>
        /// Both capacity values are ref outputs and keep any value written before an exception.
        /// </summary>
        public int Capacity(ref long totalCapacity, ref long availableCapacity)
        {
            try
            {
                return _instance.Capacity(ref totalCapacity, ref availableCapacity);
            }
            catch (Exception)
            {
                return PfmError.failed;
            }
        }

        /// <summary>
        /// mediaClean is forwarded by ref unchanged.
        /// </summary>
        public int FlushMedia(ref bool mediaClean)
        {
            try
            {
                return _instance.FlushMedia(ref mediaClean);
            }
            catch (Exception)
            {
                return PfmError.failed;
            }
        }

        /// <summary>
        /// output and outputSize are ref outputs, so a replaced output buffer survives even when
        /// failure is reported.
        /// </summary>
        public int Control(long openId, int accessLevel, int controlCode, byte[] input, ref byte[] output, ref int outputSize)
        {
            try
            {
                return _instance.Control(openId, accessLevel, controlCode, input, ref output, ref outputSize);
            }
            catch (Exception)
            {
                return PfmError.failed;
            }
        }

        /// <summary>
        /// mediaInfo and mediaLabel are ref outputs handled like the other pass-through ones.
        /// </summary>
        public int MediaInfo(long openId, ref PfmMediaInfo mediaInfo, ref string mediaLabel)
        {
            try
            {
                return _instance.MediaInfo(openId, ref mediaInfo, ref mediaLabel);
            }
            catch (Exception)
            {
                return PfmError.failed;
            }
        }
            
        /// <summary>
        /// openAttribs is forwarded by ref; an exception in the inner access check yields
        /// PfmError.failed.
        /// </summary>
        public int Access(long openId, int accessLevel, ref PfmOpenAttribs openAttribs)
        {
            try
            {
                return _instance.Access(openId, accessLevel, ref openAttribs);
            }
            catch (Exception)
            {
                return PfmError.failed;
            }
        }
    }
}
