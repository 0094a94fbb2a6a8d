// Stand-in for Pismo File Mount's attribute classes (Pfm.Attribs, Pfm.OpenAttribs, Pfm.MediaInfo,
// Pfm.FormatterSerializeOpen; Windows only, served by no registry): what a formatter fills in to
// answer the driver's ops.
public static partial class Pfm
{
    public class Attribs
    {
        public int fileType;
        public int fileFlags;
        public int extraFlags;
        public long fileSize;
        public long createTime;
        public long accessTime;
        public long writeTime;
        public long changeTime;
    }

    public class OpenAttribs
    {
        public long openId;
        public long openSequence;
        public int accessLevel;
        public Attribs attribs = new Attribs();
    }

    public class MediaInfo
    {
    }

    public interface FormatterSerializeOpen
    {
    }
}
