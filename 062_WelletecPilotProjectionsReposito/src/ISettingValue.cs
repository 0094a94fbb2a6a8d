/*
 * One setting's value: a single personal string and a collection of common strings.
 */
using System.Collections.Generic;


namespace Welletec.Pilot.ProjectionsRepository
{
    public interface ISettingValue
    {
        string Personal { get; }
        IReadOnlyCollection<string> Common { get; }
    }
}
