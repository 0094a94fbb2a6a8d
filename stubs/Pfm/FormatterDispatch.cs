// Stand-in for Pismo File Mount's formatter interface and its ops (Pfm.FormatterDispatch and the
// Pfm.Marshaller*Op interfaces; Windows only, served by no registry): the requests the driver
// hands a formatter, each answered through its op's Complete. Trailing Complete arguments that
// some callers leave out default to empty.
using System;

public static partial class Pfm
{
    public interface FormatterDispatch
    {
        void Open(MarshallerOpenOp op);
        void Replace(MarshallerReplaceOp op);
        void Move(MarshallerMoveOp op);
        void MoveReplace(MarshallerMoveReplaceOp op);
        void Delete(MarshallerDeleteOp op);
        void Close(MarshallerCloseOp op);
        void FlushFile(MarshallerFlushFileOp op);
        void List(MarshallerListOp op);
        void ListEnd(MarshallerListEndOp op);
        void Read(MarshallerReadOp op);
        void Write(MarshallerWriteOp op);
        void SetSize(MarshallerSetSizeOp op);
        void Capacity(MarshallerCapacityOp op);
        void FlushMedia(MarshallerFlushMediaOp op);
        void Control(MarshallerControlOp op);
        void MediaInfo(MarshallerMediaInfoOp op);
        void Access(MarshallerAccessOp op);
        void ReadXattr(MarshallerReadXattrOp op);
        void WriteXattr(MarshallerWriteXattrOp op);
    }

    public interface MarshallerOpenOp
    {
        string[] NameParts();
        int NamePartCount();
        int CreateFileType();
        int CreateFileFlags();
        long WriteTime();
        long NewCreateOpenId();
        int ExistingAccessLevel();
        long NewExistingOpenId();
        void Complete(int perr, bool existed, OpenAttribs openAttribs, long parentFileId = 0, string endName = null, int linkNamePartCount = 0,
            byte[] linkData = null, int linkDataSize = 0, FormatterSerializeOpen serializeOpen = null);
    }

    public interface MarshallerReplaceOp
    {
        long TargetOpenId();
        long TargetParentFileId();
        string TargetEndName();
        int CreateFileFlags();
        long WriteTime();
        long NewCreateOpenId();
        void Complete(int perr, OpenAttribs openAttribs, FormatterSerializeOpen serializeOpen = null);
    }

    public interface MarshallerMoveOp
    {
        long SourceOpenId();
        long SourceParentFileId();
        string SourceEndName();
        string[] TargetNameParts();
        int TargetNamePartCount();
        bool DeleteSource();
        long WriteTime();
        int ExistingAccessLevel();
        long NewExistingOpenId();
        void Complete(int perr, bool existed, OpenAttribs openAttribs, long parentFileId = 0, string endName = null, int linkNamePartCount = 0,
            byte[] linkData = null, int linkDataSize = 0, FormatterSerializeOpen serializeOpen = null);
    }

    public interface MarshallerMoveReplaceOp
    {
        long SourceOpenId();
        long SourceParentFileId();
        string SourceEndName();
        long TargetOpenId();
        long TargetParentFileId();
        string TargetEndName();
        bool DeleteSource();
        long WriteTime();
        void Complete(int perr);
    }

    public interface MarshallerDeleteOp
    {
        long OpenId();
        long ParentFileId();
        string EndName();
        long WriteTime();
        void Complete(int perr);
    }

    public interface MarshallerCloseOp
    {
        long OpenId();
        long OpenSequence();
        void Complete(int perr);
    }

    public interface MarshallerFlushFileOp
    {
        long OpenId();
        int FlushFlags();
        int FileFlags();
        int Color();
        long CreateTime();
        long AccessTime();
        long WriteTime();
        long ChangeTime();
        byte[] LinkData();
        int LinkDataSize();
        void Complete(int perr, OpenAttribs openAttribs, FormatterSerializeOpen serializeOpen = null);
    }

    public interface MarshallerListOp
    {
        long OpenId();
        long ListId();
        bool Add(Attribs attribs, string endName);
        void Complete(int perr, bool noMore);
    }

    public interface MarshallerListEndOp
    {
        long OpenId();
        long ListId();
        void Complete(int perr);
    }

    public interface MarshallerReadOp
    {
        long OpenId();
        long FileOffset();
        byte[] Data();
        IntPtr PinnedData();
        int RequestedSize();
        void Complete(int perr, int actualSize);
    }

    public interface MarshallerWriteOp
    {
        long OpenId();
        long FileOffset();
        byte[] Data();
        IntPtr PinnedData();
        int RequestedSize();
        void Complete(int perr, int actualSize);
    }

    public interface MarshallerSetSizeOp
    {
        long OpenId();
        long FileSize();
        void Complete(int perr);
    }

    public interface MarshallerCapacityOp
    {
        void Complete(int perr, long totalCapacity, long availableCapacity);
    }

    public interface MarshallerFlushMediaOp
    {
        void Complete(int perr, int msecFlushDelay);
    }

    public interface MarshallerControlOp
    {
        void Complete(int perr, int outputSize);
    }

    public interface MarshallerMediaInfoOp
    {
        void Complete(int perr, MediaInfo mediaInfo, string mediaLabel);
    }

    public interface MarshallerAccessOp
    {
        long OpenId();
        int AccessLevel();
        void Complete(int perr, OpenAttribs openAttribs, FormatterSerializeOpen serializeOpen = null);
    }

    public interface MarshallerReadXattrOp
    {
        void Complete(int perr, int xattrSize, int transferredSize);
    }

    public interface MarshallerWriteXattrOp
    {
        void Complete(int perr, int transferredSize);
    }
}
