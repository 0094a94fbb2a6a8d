using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.DataModifier
{
    /// <summary>
    /// The value of an object's "name" attribute, or null when it has none.
    /// </summary>
    public static class NObjectNameExtensions
    {
        public static string GetObjectName(this INObject obj)
        {
            return obj.Attributes.TryGetValue("name", out var value) ? value?.StrValue : null;
        }
    }
}
