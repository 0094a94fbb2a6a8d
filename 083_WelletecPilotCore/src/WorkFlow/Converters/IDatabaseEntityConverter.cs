/*
 * Two-way conversion between a stored object type and an entity type.
 */
namespace Welletec.Pilot.Core.WorkFlow.Converters
{
    public interface IDatabaseEntityConverter<T, TV>
    {
        int DObjectTypeId { get; set; }
        T Convert(TV entity);
        TV Convert(T entity);
    }

}
