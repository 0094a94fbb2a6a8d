// Stand-in for the older Pismo File Mount formatter interface (PfmFormatterOps, the list result
// and the attribute structs; Windows only, served by no registry): the requests the driver hands
// a formatter, each answered with a PfmError code and its ref/out results.
public interface PfmFormatterOps
{
    int Open(string[] nameParts, int createFileType, int createFileFlags, long writeTime, long newCreateOpenId, int existingAccessLevel, long newExistingOpenId, ref bool existed, ref PfmOpenAttribs openAttribs, ref long parentFileId, ref string endName);
    int Replace(long targetOpenId, long targetParentFileId, string targetEndName, int createFileFlags, long writeTime, long newCreateOpenId, ref PfmOpenAttribs openAttribs);
    int Move(long sourceOpenId, long sourceParentFileId, string sourceEndName, string[] targetNameParts, bool deleteSource, long writeTime, int existingAccessLevel, long newExistingOpenId, ref bool existed, ref PfmOpenAttribs openAttribs, ref long parentFileId, ref string endName);
    int MoveReplace(long sourceOpenId, long sourceParentFileId, string sourceEndName, long targetOpenId, long targetParentFileId, string targetEndName, bool deleteSource, long writeTime);
    int Delete(long openId, long parentFileId, string endName, long writeTime);
    int Close(long openId, long openSequence);
    int FlushFile(long openId, int flushFlags, int fileFlags, int color, long createTime, long accessTime, long writeTime, long changeTime, ref PfmOpenAttribs openAttribs);
    int List(long openId, long listId, PfmMarshallerListResult listResult);
    int ListEnd(long openId, long listId);
    int Read(long openId, long fileOffset, ref byte[] data, int requestedSize, ref int outActualSize);
    int Write(long openId, long fileOffset, byte[] data, int requestedSize, ref int outActualSize);
    int SetSize(long openId, long fileSize);
    int Capacity(ref long totalCapacity, ref long availableCapacity);
    int FlushMedia(ref bool mediaClean);
    int Control(long openId, int accessLevel, int controlCode, byte[] input, ref byte[] output, ref int outputSize);
    int MediaInfo(long openId, ref PfmMediaInfo mediaInfo, ref string mediaLabel);
    int Access(long openId, int accessLevel, ref PfmOpenAttribs openAttribs);
}

public interface PfmMarshallerListResult
{
    // added is false when the driver's buffer is full and the entry was not taken.
    void Add(ref PfmAttribs attribs, string endName, out bool added);
    void NoMore();
}

public struct PfmAttribs
{
    public int fileType;
    public int fileFlags;
    public long fileSize;
    public long createTime;
    public long accessTime;
    public long writeTime;
    public long changeTime;
}

public struct PfmOpenAttribs
{
    public long openId;
    public long openSequence;
    public int accessLevel;
    public PfmAttribs attribs;
}

public struct PfmMediaInfo
{
}
