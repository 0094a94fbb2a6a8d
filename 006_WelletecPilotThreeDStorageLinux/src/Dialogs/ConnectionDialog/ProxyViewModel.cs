/*
 * Edits proxy settings for a connection dialog by writing each change straight into the
 * ProxyParams object given to the constructor, then recomputing one validity flag. The server is
 * edited as a single "host:port" string: the constructor builds it from the params, and each later
 * edit is parsed back into Url and Port. IsValidSettingsChanged fires only when the computed flag
 * flips, not on every edit. An outside validator can force the result false through
 * SettingsIsValid.
 */
using Welletec.Pilot.Installer.Dialogs.Views;
using System;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Security;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.Common.DataProtection;
using Welletec.Pilot.Common.Utils;
using Welletec.Pilot.ThreeDStorageLinux.Dialogs.Tools;
using Welletec.Pilot.ThreeDStorageLinux.ViewModels;

namespace Welletec.Pilot.ThreeDStorageLinux.Dialogs.ConnectionDialog;

public class ProxyViewModel : ViewModelBase, ISingleValidationErrorHandler
{
    
    private ProxyParams _proxyParams;
    private readonly IPasswordHolder _proxyPasswordHolder;
    private string _proxyServer;
    private bool _isValidSettings;
    /// <summary>
    /// Starts true so that, until an outside validation result arrives, only the server and login
    /// checks decide validity.
    /// </summary>
    private bool _settingsIsValid = true;
    
    public event EventHandler? IsValidSettingsChanged;

    public ProxyViewModel(ProxyParams proxyParams, IPasswordHolder proxyPasswordHolder)
    {
        _proxyParams = proxyParams;
        _proxyPasswordHolder = proxyPasswordHolder;
        
        // Goes through the ProxyServer setter, so the rebuilt string is parsed back into the
        // params and validated before the explicit recalculation below.
        RestoreProxyServer();
        InvalidateIsValidSettings();
    }

    public bool IsProxyRequired
    {
        get { return _proxyParams.IsRequired; }
        set
        {
            _proxyParams.IsRequired = value;
            InvalidateIsValidSettings();
        }
    }

    public string? ProxyServer
    {
        get { return _proxyServer; }
        set
        {
            _proxyServer = value;
            ApplyProxyServer();
            InvalidateIsValidSettings();
        }
    }

    public string? Login
    {
        get { return _proxyParams.UserName; }
        set
        {
            _proxyParams.UserName = value;
            InvalidateIsValidSettings();
        }
    }

    public string Password
    {
        get { return _proxyParams.Password.ConvertToUnsecureString(); }
        set
        {
            _proxyParams.Password = value.ConvertToSecureString();
            InvalidateIsValidSettings();
        }
    }
    public bool IsPasswordVisible
    {
        get
        {
            // Reading this getter has a side effect: for a domain-user login, it clears the
            // password holder's password each time, while _proxyParams.Password is left unchanged.
            var isDomainUser = Login.IsDomainUser();
            
            if (isDomainUser)
            {
                _proxyPasswordHolder.Password = new SecureString();
            }
            
            return !isDomainUser;
        }
    }

    public bool IsAuthorizationRequired
    {
        get { return _proxyParams.IsAuthRequired; }
        set
        {
            _proxyParams.IsAuthRequired = value;
            InvalidateIsValidSettings();
        }
    }

    public void ClearSettings()
    {
        // Each assignment runs a setter that revalidates, so IsValidSettingsChanged can fire more
        // than once during a clear. Url and Port change only if the parser returns a non-empty
        // host.
        ProxyServer = string.Empty;
        IsProxyRequired = false;
        IsAuthorizationRequired = false;
        Login = string.Empty;
        Password = string.Empty;
    }
        
    public bool IsValidSettings
    {
        get { return _isValidSettings; }
        private set
        {
            // Assigning the same value again returns here, so listeners are notified only on real
            // transitions.
            if (_isValidSettings == value)
            {
                return;
            }
                
            _isValidSettings = value;
            IsValidSettingsChanged?.Invoke(this, EventArgs.Empty);
        }
    }
        
    protected void InvalidateIsValidSettings()
    {
        IsValidSettings = CalcIsValidSettings();
    }

    private bool CalcIsValidSettings()
    {
        // When no proxy is used, the server text, login and outside validator are all ignored.
        if (!IsProxyRequired)
        {
            return true;
        }

        // For example, "proxy.local:8080" passes the server check, but "proxy.local" fails because
        // it has no colon.
        var isValid = _settingsIsValid && IsProxyServerValid();
        if (IsAuthorizationRequired)
        {
            isValid = isValid && !string.IsNullOrEmpty(Login);
        }

        return isValid;
    }
    
    private ProxyParams GetParamsCopy(ProxyParams originalParams)
    {
        return new ProxyParams()
        {
            IsRequired = originalParams.IsRequired,
            IsAuthRequired = originalParams.IsAuthRequired,
            Url = originalParams.Url,
            Port = originalParams.Port,
            UserName = originalParams.UserName,
            Password = originalParams.Password,
        };
    }

    public bool IsParamsChanged(ProxyParams originalParams,
        ProxyParams actualParams)
    {
        // Passwords are compared as plain strings, because two secure strings with the same
        // content are not equal by reference.
        return originalParams.IsRequired != actualParams.IsRequired ||
               originalParams.IsAuthRequired != actualParams.IsAuthRequired ||
               originalParams.Url != actualParams.Url ||
               originalParams.Port != actualParams.Port ||
               originalParams.UserName != actualParams.UserName ||
               originalParams.Password.ConvertToUnsecureString() != actualParams.Password.ConvertToUnsecureString();
    }

    public bool SettingsIsValid
    {
        set
        {
            _settingsIsValid = value;
            InvalidateIsValidSettings();
        }
    }
    /// <summary>
    /// The assigned value is discarded, so error messages never affect validity. Only
    /// SettingsIsValid does.
    /// </summary>
    public string Error { set {  } }

    void ApplyProxyServer()
    {
        var (host, port) = ProxyParser.Parse(ProxyServer);
        if (host != string.Empty)
        {
            _proxyParams.Url = host;
            _proxyParams.Port = port;    
        }
    }
    
    private bool IsProxyServerValid()
    {
        if (string.IsNullOrEmpty(ProxyServer))
        {
            return false;
        }
        
        // Only the text after the last colon must parse as an integer, so "a:b:80" passes while
        // "host:" and "host:abc" fail.
        var index = ProxyServer.LastIndexOf(":", StringComparison.InvariantCultureIgnoreCase);
        
        if (index == -1)
        {
            return false;
        }
        
        if (!int.TryParse(ProxyServer.Substring(index + 1, ProxyServer.Length - index - 1),
                NumberStyles.Integer, CultureInfo.InvariantCulture, out _))
        {
            return false;
        }
        
        return true;
    }
    
    protected void RestoreProxyServer()
    {
        // For example, Url "proxy" and Port 3128 give "proxy:3128".
        ProxyServer = string.Join(":", _proxyParams.Url, _proxyParams.Port);
    }
}
