/*
 * Adapts the virtual drive logic to the PFM formatter callbacks by running each operation on the
 * shared prioritized queue instead of on the calling thread. Every method returns PfmError.invalid
 * when no logic was supplied. Otherwise it copies its ref arguments into locals, because a lambda
 * cannot capture ref parameters, runs the call through RunAction, and copies the locals back so
 * the caller sees whatever the logic wrote. The result is read right after RunAction, so this
 * relies on the queue's Invoke finishing the action before it returns.
 */
using Welletec.Pilot.Client.ProjectFiles.VirtualFileSystem;

namespace Welletec.Pilot.Client.ProjectFiles
{
    class VirtualDriveThread : IVirtualDrive, global::PfmFormatterOps
    {
        private readonly IPrioritizedQueue _queue;
        private readonly IVirtualDrive _logic;

        public VirtualDriveThread(IVirtualDrive logic, IPrioritizedQueue queue)
        {
            _queue = queue;
            _logic = logic;
        }

        public int Open(string[] nameParts, int createFileType, int createFileFlags, long writeTime, long newCreateOpenId, int existingAccessLevel, long newExistingOpenId, ref bool existed, ref PfmOpenAttribs openAttribs, ref long parentFileId, ref string endName)
        {
            // Without logic, the callback fails with PfmError.invalid and nothing is queued.
            if (_logic == null) return global::PfmError.invalid;

            // Stays 0 unless the queued call assigns it.
            int result = 0;
            // All four ref values go in and come back out, so the logic sees the caller's starting
            // values and may overwrite any of them.
            var existedLocal = existed;
            var openAttribsLocal = openAttribs;
            var parentFileIdLocal = parentFileId;
            var endNameLocal = endName;
            RunAction(() => result = _logic.Open(nameParts, createFileType, createFileFlags, writeTime, newCreateOpenId, existingAccessLevel, newExistingOpenId, ref existedLocal, ref openAttribsLocal, ref parentFileIdLocal, ref endNameLocal));
            existed = existedLocal;
            openAttribs = openAttribsLocal;
            parentFileId = parentFileIdLocal;
            endName = endNameLocal;
            return result;
        }

        public int Replace(long targetOpenId, long targetParentFileId, string targetEndName, int createFileFlags, long writeTime, long newCreateOpenId, ref PfmOpenAttribs openAttribs)
        {
            if (_logic == null) return global::PfmError.invalid;

            int result = 0;
            // Only openAttribs is passed by reference here; the target ids and name are captured
            // by value.
            var openAttribsLocal = openAttribs;
            RunAction(() => result = _logic.Replace(targetOpenId, targetParentFileId, targetEndName, createFileFlags, writeTime, newCreateOpenId, ref openAttribsLocal));
            openAttribs = openAttribsLocal;
            return result;
        }

        public int Move(long sourceOpenId, long sourceParentFileId, string sourceEndName, string[] targetNameParts, bool deleteSource, long writeTime, int existingAccessLevel, long newExistingOpenId, ref bool existed, ref PfmOpenAttribs openAttribs, ref long parentFileId, ref string endName)
        {
            if (_logic == null) return global::PfmError.invalid;

            int result = 0;
            // Uses the same copy-in, copy-out pattern as Open for the four ref values; the source
            // and target arguments are captured unchanged.
            var existedLocal = existed;
            var openAttribsLocal = openAttribs;
            var parentFileIdLocal = parentFileId;
            var endNameLocal = endName;
            RunAction(() => result = _logic.Move(sourceOpenId, sourceParentFileId, sourceEndName, targetNameParts, deleteSource, writeTime, existingAccessLevel, newExistingOpenId, ref existedLocal, ref openAttribsLocal, ref parentFileIdLocal, ref endNameLocal));
            existed = existedLocal;
            openAttribs = openAttribsLocal;
            parentFileId = parentFileIdLocal;
            endName = endNameLocal;
            return result;
        }

        public int MoveReplace(long sourceOpenId, long sourceParentFileId, string sourceEndName, long targetOpenId, long targetParentFileId, string targetEndName, bool deleteSource, long writeTime)
        {
            if (_logic == null) return global::PfmError.invalid;

            int result = 0;
            // There are no ref arguments, so the call is queued directly and only its status code
            // comes back.
            RunAction(() => result = _logic.MoveReplace(sourceOpenId, sourceParentFileId, sourceEndName, targetOpenId, targetParentFileId, targetEndName, deleteSource, writeTime));
            return result;
        }

        public int Delete(long openId, long parentFileId, string endName, long writeTime)
        {
            if (_logic == null) return global::PfmError.invalid;

            int result = 0;
            // Uses the same direct forwarding; the parent id, end name and write time are captured
            // by value.
            RunAction(() => result = _logic.Delete(openId, parentFileId, endName, writeTime));
            return result;
        }

        public int Close(long openId, long openSequence)
        {
            if (_logic == null) return global::PfmError.invalid;

            int result = 0;
            // openSequence is forwarded exactly as received.
            RunAction(() => result = _logic.Close(openId, openSequence));
            return result;
        }

        public int FlushFile(long openId, int flushFlags, int fileFlags, int color, long createTime, long accessTime,
            long writeTime, long changeTime, ref PfmOpenAttribs openAttribs)
        {
            if (_logic == null) return global::PfmError.invalid;

            int result = 0;
            // Only the open attributes travel back; the flags and the four timestamps go in by
            // value.
            var openAttribsLocal = openAttribs;
            RunAction(() => result = _logic.FlushFile(openId, flushFlags, fileFlags, color, createTime, accessTime, writeTime, changeTime, ref openAttribsLocal));
            openAttribs = openAttribsLocal;
            return result; 
        }

        public int List(long openId, long listId, PfmMarshallerListResult listResult)
        {
            if (_logic == null) return global::PfmError.invalid;

            int result = 0;
            // listResult is not a ref parameter, so it is captured directly and needs no
            // copy-back.
            RunAction(() => result = _logic.List(openId, listId, listResult));
            return result;
        }

        public int ListEnd(long openId, long listId)
        {
            if (_logic == null) return global::PfmError.invalid;

            int result = 0;
            // Uses the same direct forwarding as List, with the same open and list ids.
            RunAction(() => result = _logic.ListEnd(openId, listId));
            return result;
        }

        public int Read(long openId, long fileOffset, ref byte[] data, int requestedSize, ref int outActualSize)
        {
            if (_logic == null) return global::PfmError.invalid;

            int result = 0;
            // The array reference itself is copied back, so if the logic assigns a different
            // array, the caller receives that one. outActualSize returns the count the logic
            // reports.
            var dataLocal = data;
            var outActualSizeLocal = outActualSize;
            RunAction(() => result = _logic.Read(openId, fileOffset, ref dataLocal, requestedSize, ref outActualSizeLocal));
            data = dataLocal;
            outActualSize = outActualSizeLocal;
            return result;
        }

        public int Write(long openId, long fileOffset, byte[] data, int requestedSize, ref int outActualSize)
        {
            if (_logic == null) return global::PfmError.invalid;

            int result = 0;
            var outActualSizeLocal = outActualSize;
            // data is passed by value here; only outActualSize comes back.
            RunAction(() => result = _logic.Write(openId, fileOffset, data, requestedSize, ref outActualSizeLocal));
            outActualSize = outActualSizeLocal;
            return result;
        }

        public int SetSize(long openId, long fileSize)
        {
            if (_logic == null) return global::PfmError.invalid;

            int result = 0;
            // Forwards the new size unchanged and returns only the status.
            RunAction(() => result = _logic.SetSize(openId, fileSize));
            return result;
        }

        public int Capacity(ref long totalCapacity, ref long availableCapacity)
        {
            if (_logic == null) return global::PfmError.invalid;

            int result = 0;
            // Both capacities are in-out: the caller's values go in and the logic's values come
            // back.
            var totalCapacityLocal = totalCapacity;
            var availableCapacityLocal = availableCapacity;
            RunAction(() => result = _logic.Capacity(ref totalCapacityLocal, ref availableCapacityLocal));
            totalCapacity = totalCapacityLocal;
            availableCapacity = availableCapacityLocal;
            return result;
        }

        public int FlushMedia(ref bool mediaClean)
        {
            if (_logic == null) return global::PfmError.invalid;

            int result = 0;
            var mediaCleanLocal = mediaClean;
            // The caller receives the logic's mediaClean value after the flush.
            RunAction(() => result = _logic.FlushMedia(ref mediaCleanLocal));
            mediaClean = mediaCleanLocal;
            return result;
        }

        public int Control(long openId, int accessLevel, int controlCode, byte[] input, ref byte[] output, ref int outputSize)
        {
            if (_logic == null) return global::PfmError.invalid;

            int result = 0;
            // As in Read, both the output array reference and its size are copied back.
            var outputLocal = output;
            var outputSizeLocal = outputSize;
            RunAction(() => result = _logic.Control(openId, accessLevel, controlCode, input, ref outputLocal, ref outputSizeLocal));
            output = outputLocal;
            outputSize = outputSizeLocal;
            return result;
        }

        public int MediaInfo(long openId, ref PfmMediaInfo mediaInfo, ref string mediaLabel)
        {
            if (_logic == null) return global::PfmError.invalid;

            int result = 0;
            // The media info and the label both come back from the logic.
            var mediaInfoLocal = mediaInfo;
            var mediaLabelLocal = mediaLabel;
            RunAction(() => result = _logic.MediaInfo(openId, ref mediaInfoLocal, ref mediaLabelLocal));
            mediaInfo = mediaInfoLocal;
            mediaLabel = mediaLabelLocal;
            return result;
        }

        public int Access(long openId, int accessLevel, ref PfmOpenAttribs openAttribs)
        {
            if (_logic == null) return global::PfmError.invalid;

            int result = 0;
            var openAttribsLocal = openAttribs;
            // The access level goes in by value, and the attributes come back.
            RunAction(() => result = _logic.Access(openId, accessLevel, ref openAttribsLocal));
            openAttribs = openAttribsLocal;
            return result;
        }

        private void RunAction(System.Action action)
        {
            // Every callback uses Priority3 on the same queue that PilotStorageSession also hands
            // to its listeners and to the controller's queues.
            _queue.Invoke(action, QueuePriority.Priority3);
        }
    }
}
