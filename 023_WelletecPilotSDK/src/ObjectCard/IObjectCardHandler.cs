/*
 * Declares code that fills a card through a modifier and reacts when an attribute value changes.
 */
namespace Welletec.Pilot.SDK.ObjectCard
{
    public interface IObjectCardHandler
    {
        bool Handle(IAttributeModifier modifier, ObjectCardContext context);
        bool OnValueChanged(IAttribute sender, AttributeValueChangedEventArgs args, IAttributeModifier modifier);
    }
}
