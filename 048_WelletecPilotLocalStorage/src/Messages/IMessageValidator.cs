/*
 * Checks a single INMessage; Validate returns nothing.
 */
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage.Messages
{
    interface IMessageValidator
    {
        void Validate(INMessage message);
    }
}
