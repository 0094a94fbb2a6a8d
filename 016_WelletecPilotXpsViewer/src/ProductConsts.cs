/*
 * Holds the product's fixed name and description strings.
 */
namespace Welletec.Pilot.XpsViewer
{
    public class ProductConsts
    {
        public const string PRODUCT_NAME = "Pilot-XPS";
        public const string PRODUCT_DESCRIPTION = "Pilot Xps Viewer";
    }
}
