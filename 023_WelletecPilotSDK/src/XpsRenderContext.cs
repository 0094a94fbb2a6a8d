/*
 * Empty context for XPS rendering, passed by reference through MarshalByRefObject.
 */
using System;

namespace Welletec.Pilot.SDK
{
    public class XpsRenderContext : MarshalByRefObject
    {
    }
}
