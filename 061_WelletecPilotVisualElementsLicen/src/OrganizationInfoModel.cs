/*
 * Edits an OrganizationInfo through four string properties that read and write its fields
 * directly, each raising its own change notification. Validity needs all four fields filled and no
 * error flagged through HasValidationError.
 */
using Welletec.Pilot.LicenseCoreShared;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;
using System.Windows;

namespace Welletec.Pilot.VisualElementsLicense
{
  public class OrganizationInfoModel : PropertyChangedBase, ISingleValidationErrorHandler
  {
    private OrganizationInfo _orgInfo;
    private bool _hasValidationError;

    /// <summary>
    /// Starts from an empty OrganizationInfo, so the field getters have an object to read.
    /// </summary>
    public OrganizationInfoModel()
    {
      Info = new OrganizationInfo();
    }

    public OrganizationInfoModel(OrganizationInfo organizationInfo)
    {
      Info = organizationInfo;
    }

    /// <summary>
    /// Replacing the wrapped object raises no per-field notification by itself; Refresh is the only
    /// signal that all four fields now read from the new object.
    /// </summary>
    public OrganizationInfo Info
    {
      get { return _orgInfo;}
      set
      {
        _orgInfo = value;
        Refresh();
      }
    }

    public string OrganizationName
    {
      get { return _orgInfo.Name; }
      set
      {
        _orgInfo.Name = value;
        NotifyOfPropertyChange(nameof(OrganizationName));
      }
    }
    public string OrganizationInn
    {
      get { return _orgInfo.Inn; }
      set
      {
        _orgInfo.Inn = value;
        NotifyOfPropertyChange(nameof(OrganizationInn));
      }
    }

    public string OrganizationAddress
    {
      get { return _orgInfo.Address; }
      set
      {
        _orgInfo.Address = value;
        NotifyOfPropertyChange(nameof(OrganizationAddress));
      }
    }

    public string OrganizationContacts
    {
      get { return _orgInfo.ContactInfo; }
      set
      {
        _orgInfo.ContactInfo = value;
        NotifyOfPropertyChange(nameof(OrganizationContacts));
      }
    }

    /// <summary>
    /// Null and empty fields both fail; whitespace-only text passes.
    /// </summary>
    public bool IsValid()
    {
      return  !string.IsNullOrEmpty(OrganizationName)
             && !string.IsNullOrEmpty(OrganizationInn)
             && !string.IsNullOrEmpty(OrganizationAddress)
             && !string.IsNullOrEmpty(OrganizationContacts)
             && !_hasValidationError;
    }

    #region ISingleValidation

    public bool HasValidationError
    {
      get => _hasValidationError;
      set
      {
        _hasValidationError = value;
        NotifyOfPropertyChange(nameof(HasValidationError));
      }
    }

    /// <summary>
    /// Plain auto-property with no change notification.
    /// </summary>
    public string Error { get; set; }

    #endregion
  }
}
