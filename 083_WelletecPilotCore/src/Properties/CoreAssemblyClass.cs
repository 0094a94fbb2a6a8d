/*
 * Declares an empty public class with no members.
 */
namespace Welletec.Pilot.Core.Properties
{
    public class CoreAssemblyClass
    {
    }
}
