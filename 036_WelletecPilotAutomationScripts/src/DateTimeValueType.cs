/*
 * Names two date-time value choices: Now and Null.
 */
namespace Welletec.Pilot.AutomationScripts
{
    public enum DateTimeValueType
    {
        Now,
        Null
    }
}
