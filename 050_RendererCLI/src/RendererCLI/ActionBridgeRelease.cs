// Written: the base ActionBridge (050) takes its native action's release from (stubs/RendererCLI).
namespace RendererCLI
{
	internal partial class ActionBridge : NativeAction
	{
	}
}
