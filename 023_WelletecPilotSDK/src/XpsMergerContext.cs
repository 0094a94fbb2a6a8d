/*
 * Empty context for XPS merging, passed by reference through MarshalByRefObject.
 */
using System;

namespace Welletec.Pilot.SDK
{
    public class XpsMergerContext : MarshalByRefObject
    {
    }
}
