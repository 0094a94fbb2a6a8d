/*
 * Declares a generic range with a start and an end, which tests a single value or a whole other
 * range against it.
 */
namespace Welletec.Pilot.BimViewer.Data.BimModelSource {
    public interface IRange<T> {
        T Start { get; }
        T End { get; }
        bool Includes(T value);
        bool LessThan(T value);
        bool Includes(IRange<T> range);
    }
}
