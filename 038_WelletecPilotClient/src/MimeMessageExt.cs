/*
 * Reads a named public property from a Message or MessageHeader by reflection, returning null when
 * no such property exists.
 */
using MsgReader.Mime;
using MsgReader.Mime.Header;

internal static class MimeMessageExt
{
    internal static object GetProperty(this Message src, string propName)
    {
        return src.GetType().GetProperty(propName)?.GetValue(src);
    }
    
    internal static object GetProperty(this MessageHeader src, string propName)
    {
        return src.GetType().GetProperty(propName)?.GetValue(src);
    }
}
