/*
 * Product name, description and virtual drive label kept as compile-time string constants.
 */
using Welletec.Pilot;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.PilotECM
{
	public class ProductConsts
	{
		public const string PRODUCT_NAME = "Pilot-ECM";
		public const string PRODUCT_DESCRIPTION = "Pilot Enterprise Content Management";
		public const string VIRTUAL_DRIVE_LABEL = "Pilot-ECM Storage";
	}
}
