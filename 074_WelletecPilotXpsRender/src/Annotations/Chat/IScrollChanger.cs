/*
 * Declares a contract with one parameterless method, ToBottom, for implementers to provide.
 */
namespace Welletec.Pilot.XpsRender.Annotations.Chat
{
    public interface IScrollChanger
    {
        void ToBottom();
    }
}
