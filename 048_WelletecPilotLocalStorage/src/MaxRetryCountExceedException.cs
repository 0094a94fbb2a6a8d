/*
 * Exception type that declares no constructors or members, so only the parameterless constructor
 * exists.
 */
using System;

namespace Welletec.Pilot.LocalStorage
{
    public class MaxRetryCountExceedException : Exception
    {
    }
}
