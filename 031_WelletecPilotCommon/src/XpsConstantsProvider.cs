/*
 * Static methods return fixed strings. Both graphic-layer values end with an underscore, and the
 * content one inserts CONTENT_ after PILOT_.
 */
namespace Welletec.Pilot.Common
{
	public class XpsConstantsProvider
	{
		public static string GetGraphicLayerElementDefinition()
		{
			return "PILOT_GRAPHIC_LAYER_ELEMENT_";
		}

        public static string GetGraphicLayerElementContent()
        {
            return "PILOT_CONTENT_GRAPHIC_LAYER_ELEMENT_";
        }

        public static string GetAnnotationDefinition()
		{
			return "Annotation";
		}

		public static string GetAnnotationChatMessage()
		{
			return "Note_Chat_Message";
		}
	}
}
