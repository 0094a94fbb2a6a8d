/*
 * Holds a shared key string computed once, when the type is first used.
 */
using System;

namespace Welletec.Pilot.Client.Reports
{
    public class ReportConstants
    {
        public static string ContainerKey { get; }

        static ReportConstants()
        {
            ContainerKey = Guid.Empty.ToString();
        }
    }
}
