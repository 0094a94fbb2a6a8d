/*
 * Wraps one Product as an editable row, adding display text, selection and check state, and the
 * ids of the rows it depends on. Workplaces writes straight through to the wrapped Product and,
 * like IsChecked, raises its event only on a real change, which the owning list model uses to
 * recompute dependent rows.
 */
using Welletec.Pilot.LicenseCoreShared;
using Welletec.Pilot.VisualElements.Tools;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.VisualElementsLicense
{
  public class ProductDisplayParam : PropertyChangedBase
  {
    private Product _licenseProduct;
    private bool _selected;
    private bool _isLastLeaf;
    private bool _isChecked;

    /// <summary>
    /// IsDependent is true only for a non-null, non-empty dependsOn; null and an empty collection
    /// both mean independent.
    /// </summary>
    public ProductDisplayParam(Product licenseProduct, IReadOnlyCollection<int> dependsOn = null)
    {
      DependsOn = dependsOn;
      _licenseProduct = licenseProduct;
      IsDependent = dependsOn != null && dependsOn.Any();
    }

    public Product Product => _licenseProduct;
    public string RightHolder { get; set; }

    public string ProductName
    {
      get { return _licenseProduct.ProductName; }
    }

    /// <summary>
    /// Matches the ids listed in other rows' DependsOn.
    /// </summary>
    public int Id => Product.LicenseCode;
    public IReadOnlyCollection<int> DependsOn { get; }
    public bool IsDependent { get; }

    /// <summary>
    /// Equal values return early, so neither the notification nor OnUpdateWorkplace fires for them.
    /// </summary>
    public int Workplaces
    {
      get { return _licenseProduct.Workplaces; }
      set
      {
        if(_licenseProduct.Workplaces == value)
          return;

        var oldVal = _licenseProduct.Workplaces;

        _licenseProduct.Workplaces = value;
        NotifyOfPropertyChange(nameof(Workplaces));

        if (OnUpdateWorkplace != null && oldVal != _licenseProduct.Workplaces) 
          OnUpdateWorkplace(this, EventArgs.Empty);
      }
    }

    public string Description { get; set; }

    public event EventHandler OnUpdateWorkplace;
    public event EventHandler OnUpdateIsChecked;

    public bool Selected
    {
      get
      {
        return _selected;
      }
      set
      {
        _selected = value;
        if (!_selected)
        {
          Workplaces = _licenseProduct.Workplaces;
        }
        NotifyOfPropertyChange(nameof(Selected));
      }
    }

    public bool IsLastLeaf
    {
      get { return _isLastLeaf; }
      set
      {
        _isLastLeaf = value;
        NotifyOfPropertyChange(nameof(IsLastLeaf));
      }
    }

    /// <summary>
    /// The event fires after the notification, so handlers see the new value.
    /// </summary>
    public bool IsChecked
    {
      get { return _isChecked; }
      set
      {
        if (_isChecked == value)
          return;

        _isChecked = value;
        NotifyOfPropertyChange(nameof(IsChecked));
        OnUpdateIsChecked?.Invoke(this, EventArgs.Empty);
      }
    }
  }
}
