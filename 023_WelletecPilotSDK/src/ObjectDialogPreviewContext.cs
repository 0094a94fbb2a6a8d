/*
 * Empty context for object dialog preview, passed by reference through MarshalByRefObject.
 */
using System;

namespace Welletec.Pilot.SDK
{
    public class ObjectDialogPreviewContext : MarshalByRefObject
    {
    }
}
