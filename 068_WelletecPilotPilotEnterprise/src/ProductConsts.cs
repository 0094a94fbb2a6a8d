/*
 * String constants for the Enterprise edition's product name, description and virtual drive label.
 */
namespace Welletec.Pilot.PilotEnterprise
{
    public class ProductConsts
    {
        public const string PRODUCT_NAME = "Pilot-ICE Enterprise";
        public const string PRODUCT_DESCRIPTION = "Pilot-ICE Enterprise";
        public const string VIRTUAL_DRIVE_LABEL = "Pilot-Enterprise Storage";
    }
}
