/*
 * Empty context for signature requests, passed by reference through MarshalByRefObject.
 */
using System;

namespace Welletec.Pilot.SDK
{
    public class SignatureRequestsContext : MarshalByRefObject
    {
    }
}
