/*
 * One changed person field, named, with its old and new string values.
 */
namespace Welletec.Pilot.DataClasses
{
    public interface IPersonChangeData
    {
        string FieldName { get;}

        string OldValue { get;}

        string NewValue { get;}
    }
}
