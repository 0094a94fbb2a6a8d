namespace Welletec.Pilot.MyAdmin
{
    /// <summary>
    /// A workplace of a licensed product: the connections whose reservations the administrator
    /// looks at.
    /// </summary>
    public abstract class AbstractWorkplace
    {
    }
}
