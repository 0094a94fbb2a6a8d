/*
 * Carries the arguments of a node-creation command: a type id and a selected node, both fixed at
 * construction, plus a file name that can be set afterwards.
 */
using Welletec.Pilot.ClientCore;

namespace Welletec.Pilot.Client.Controls
{
    public class CreateNodeCommandParameter
    {
        public CreateNodeCommandParameter(int typeId, IObjectNodeViewModel selectedNode)
        {
            TypeId = typeId;
            SelectedNode = selectedNode;
        }

        public int TypeId { get; private set; }

        public IObjectNodeViewModel SelectedNode { get; private set; }

        public string Filename { get; set; }
    }
}
