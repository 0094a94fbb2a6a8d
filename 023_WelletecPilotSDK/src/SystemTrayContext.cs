/*
 * Empty context for the system tray, passed by reference through MarshalByRefObject.
 */
using System;

namespace Welletec.Pilot.SDK
{
    public class SystemTrayContext : MarshalByRefObject
    {
    }
}
