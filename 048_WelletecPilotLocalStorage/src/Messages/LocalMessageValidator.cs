using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Security;

namespace Welletec.Pilot.LocalStorage.Messages
{
    /// <summary>
    /// Checks a message the person writes before it is stored and sent: the same input rules the
    /// server applies to a message it receives (sizes, text length, depth of related messages), so
    /// a message the server would refuse is refused at once.
    /// </summary>
    internal class LocalMessageValidator : IMessageValidator
    {
        public void Validate(INMessage message)
        {
            MessageInputValidator.Validate(message);
        }
    }
}
