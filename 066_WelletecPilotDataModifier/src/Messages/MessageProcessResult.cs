/*
 * Holds a map from int keys to booleans together with a list of response DMessage objects. The
 * setters are private, so only the constructor assigns them. It stores the references it is given,
 * so later changes to those collections show through.
 */
namespace Welletec.Pilot.DataModifier.Messages
{
    using System.Collections.Generic;
    using Welletec.Pilot.DataClasses;

    public class MessageProcessResult
    {
        public MessageProcessResult(Dictionary<int, bool> personsToNotify, List<DMessage> responseMessages)
        {
            PersonsToNotify = personsToNotify;
            ResponseMessages = responseMessages;
        }

        public Dictionary<int, bool> PersonsToNotify
        { get; private set; }
        public List<DMessage> ResponseMessages
        { get; private set; }
    }
}
