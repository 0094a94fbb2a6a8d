/*
 * Chooses a model part type and fills its attributes from file change info.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.BimServer.Process.ObjectCreate
{
    public interface IModelPartStrategy
    {
        INType ModelPartType { get; }

        void FillAttributes(IObjectChangeBuilder modelPartBuilder, IFileChangeInfo fileInfo);
    }
}
