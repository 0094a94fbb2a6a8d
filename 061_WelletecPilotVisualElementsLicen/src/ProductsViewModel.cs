/*
 * Holds the product rows for one license type and keeps them consistent as the user edits them.
 * Init rebuilds Products from LicenseProducts.List, each row starting at zero workplaces and wired
 * to this model's handlers; a change to a row's workplaces or check state then runs
 * UpdateDependentProducts over every dependent row. The Set methods push saved products into rows
 * matched by license code, and Validate and ToString read the result back.
 */
using Welletec.Pilot.LicenseCoreShared;
using Welletec.Pilot.VisualElements.Tools;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;

namespace Welletec.Pilot.VisualElementsLicense
{
  public class ProductsViewModel : PropertyChangedBase
  {
    public ObservableCollection<ProductDisplayParam> Products { get; private set; }
    private ProductDisplayParam _selectedProduct;
    private bool _isVisible;
    /// <summary>
    /// Marks only the new item as Selected by first clearing the flag on every row; null leaves
    /// every row unselected.
    /// </summary>
    public ProductDisplayParam SelectedProduct
    {
      get
      {
        return _selectedProduct;
      }
      set
      {
        _selectedProduct = value;

        foreach (var item in Products)
          item.Selected = false;

        if (_selectedProduct != null)
          _selectedProduct.Selected = true;

        Refresh();
      }
    }

    public bool IsVisible         
    {
      get
      {
        return _isVisible;
      }
      private set
      {
        _isVisible = value;
        NotifyOfPropertyChange(nameof(IsVisible));
      }
    }

    public ProductsViewModel()
    {
      IsVisible = true;
      Products = new ObservableCollection<ProductDisplayParam>();
    }
    
    /// <summary>
    /// Handlers are removed before Clear so rows dropped from the collection no longer call back
    /// into this model.
    /// </summary>
    public void Init(LicenseType licenseType)
    {
      Products.ToList().ForEach(p =>
        {
          p.OnUpdateWorkplace -= OnUpdateWorkplace;
          p.OnUpdateIsChecked -= OnUpdateIsChecked;
        });

      Products.Clear();

      LicenseProducts.List.Where(p => p.LicenseType == licenseType).ToList().ForEach(p =>
        {
          AddProduct(p);
        });
    }

    /// <summary>
    /// One line per row with workplaces above zero, as name plus count: a row with 3 workplaces
    /// gives "Name(3)", and rows at zero are left out.
    /// </summary>
    public override string ToString()
    {
      var res = new StringBuilder();
      
      foreach (var p in Products)
      {
        if (p.Workplaces > 0)
        {
          res.AppendLine(p.ProductName + "(" + p.Workplaces + ")");
        }
      }

      return res.ToString();
    }

    /// <summary>
    /// Trial licenses need at least one checked row, others a total workplace count above zero, so
    /// an empty Products fails either way.
    /// </summary>
    public bool Validate(bool isTrial)
    {
      if(isTrial)
        return Products.Any(product => product.IsChecked);
      
      return Products.Sum(p => p.Workplaces) > 0;
    }

    public void Hide()
    {
      IsVisible = false;
    }
    
    
    /// <summary>
    /// Products whose license code has no matching row are ignored.
    /// </summary>
    public void SetWorkplacesFromProducts(List<Product> products)
    {
      foreach (var p in products)
      {
        UpdateWorkplace(p);
      }
    }

    public void SetWorkplaces(int workplaces)
    {
      foreach (var p in Products)
      {
        p.Workplaces = workplaces;
      }
    }

    /// <summary>
    /// Only checks matching rows; rows not named in the list keep their current state.
    /// </summary>
    public void SetIsChecked(List<Product> products)
    {
      foreach (var product in products)
      {
        UpdateIsChecked(product);
      }
    }

    public void SetAllChecked()
    {
      Products.ToList().ForEach(p =>
          {
            p.IsChecked = true;
          });
    }

    private void AddProduct(LicenseProduct licenseProduct)
    {
      var productItem = new ProductDisplayParam(new Product(licenseProduct.Id, 0), licenseProduct.DependsOn)
      {
        Description = licenseProduct.Description,
        RightHolder = licenseProduct.RightHolder
      };
      productItem.OnUpdateWorkplace += OnUpdateWorkplace;
      productItem.OnUpdateIsChecked += OnUpdateIsChecked;
      Products.Add(productItem);
    }


    /// <summary>
    /// Setting a dependent row's workplaces inside UpdateDependentProducts raises this handler
    /// again; the recursion ends because the setters ignore unchanged values.
    /// </summary>
    private void OnUpdateWorkplace(object sender, System.EventArgs eventArgs)
    {
      var product = sender as ProductDisplayParam;
      if (product != null)
      {
        UpdateWorkplace(product.Product);
      }

      UpdateDependentProducts();

      NotifyOfPropertyChange(nameof(Products));
    }

    private void OnUpdateIsChecked(object sender, System.EventArgs eventArgs)
    {
      UpdateDependentProducts();

      NotifyOfPropertyChange(nameof(Products));
    }

    private void UpdateWorkplace(Product product)
    {
      var displayProduct = Products.FirstOrDefault(p => p.Id.Equals(product.LicenseCode));

      if (displayProduct != null)
      {
        displayProduct.Workplaces = product.Workplaces;
      }
    }

    private void UpdateIsChecked(Product product)
    {
      var displayProduct = Products.FirstOrDefault(p => p.Id.Equals(product.LicenseCode));

      if (displayProduct != null)
      {
        displayProduct.IsChecked = true;
      }
    }

    private bool _isTrial;
    public bool IsTrial
    {
      get { return _isTrial; }
      set
      {
        _isTrial = value; 
        NotifyOfPropertyChange(nameof(IsTrial));
      }
    }

    private bool _isTemporary;
    public bool IsTemporary
    {
      get { return _isTemporary; }
      set
      {
        _isTemporary = value; 
        NotifyOfPropertyChange(nameof(IsTemporary));
      }
    }

    /// <summary>
    /// A dependent row becomes checked if any master is checked, and holds workplaces only while
    /// some master has more than zero: a master at 2 lifts a dependent at 0 to 1, and that master
    /// back at 0 resets it to 0.
    /// </summary>
    private void UpdateDependentProducts()
    {
      foreach (var productToUpdate in Products.Where(x => x.IsDependent))
      {
        var mustBeChecked = false;
        var mustBeNonEmpty = false;
        if (productToUpdate.DependsOn != null)
        {
          foreach (var masterProductId in productToUpdate.DependsOn)
          {
            // First throws if a master id has no row in Products, so every DependsOn id must
            // belong to the same license type.
            var masterProduct = Products.First(x => x.Id == masterProductId);
            if (masterProduct.IsChecked)
              mustBeChecked = true;
            if (masterProduct.Workplaces > 0)
              mustBeNonEmpty = true;
          }
        }
        if (productToUpdate.Workplaces == 0 && mustBeNonEmpty)
          productToUpdate.Workplaces = 1;
        if (productToUpdate.Workplaces != 0 && !mustBeNonEmpty)
          productToUpdate.Workplaces = 0;
        productToUpdate.IsChecked = mustBeChecked;
      }
    }
  }
}
