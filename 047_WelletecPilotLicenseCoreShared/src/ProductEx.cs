/*
 * Wraps a Product and exposes it, its name and its workplace count; the setter on Workplaces
 * writes through to the wrapped Product, since ProductEx keeps no copy of the count.
 */
namespace Welletec.Pilot.LicenseCoreShared
{
    public class ProductEx
    {
        private readonly Product _licenseProduct;

        public ProductEx(Product licenseProduct)
        {
            _licenseProduct = licenseProduct;
        }

        public Product Product
        {
            get { return _licenseProduct; }
        }

        public string ProductName
        {
            get { return _licenseProduct.ProductName; }
        }

        public int Workplaces
        {
            get { return _licenseProduct.Workplaces; }
            set { _licenseProduct.Workplaces = value; }
        }
    }
}
