/*
 * Declares a single argumentless operation that builds the annotation chats.
 */
namespace Welletec.Pilot.XpsRender.Annotations
{
    public interface IAnnotationChatBuilder
    {
        void BuildChats();
    }
}
