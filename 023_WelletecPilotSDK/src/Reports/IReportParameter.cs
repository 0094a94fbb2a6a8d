/*
 * Describes one report parameter: its value type and title, how a single or multiple value is
 * chosen, and how values convert to and from strings.
 */
using System;

namespace Welletec.Pilot.SDK.Reports
{
    public interface IReportParameter
    {
        Type Type { get; }
        string Title { get; }
        object Choose(bool multiValue);
        IFormatProvider GetFormatProvider(bool multiValue);
        bool CanSerialize(object data);
        string SerializeData(object data);
        bool CanDeserialize(string value, string typeName);
        object DeserializeData(string value, string typeName);
    }
}
