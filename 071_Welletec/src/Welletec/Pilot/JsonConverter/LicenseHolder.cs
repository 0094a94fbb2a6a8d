/*
 * Loads signed licence XML streams, verifies them against an embedded RSA public key and hands the
 * data to LicenseHolderLogic, which keeps the licence list and does all counting, consuming and
 * releasing. Each constructor builds its own LicenseFactory and logic. The stream constructors
 * feed each stream through AddLicenseAsync in order, while the constructor without streams starts
 * with a free licence only. Verification reads each stream twice, once for the signature and once
 * for deserialization. The async methods either pass the logic's tasks through or wrap its results
 * in finished tasks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Threading.Tasks;
using System.Xml;
using Welletec.Pilot.JsonConverter.PublicNamespace;
using Welletec.Pilot.LicenseCoreShared;
using log4net;

namespace Welletec.Pilot.JsonConverter;

internal sealed class LicenseHolder : ILicenseHolder
{

    private readonly string _product;
    private readonly LicenseHolderLogic _licenseHolderLogic;

    /// <summary>
    /// Uses the current time as the execution date and has no reservation provider. The free
    /// licence added here is replaced by the first licence added later.
    /// </summary>
    internal LicenseHolder(string product = "pilot-license", ILicenseStorage? licenseStorage = null)
    {
        _product = product;
        LicenseData freeLicenseData = new(Guid.Empty, new OrganizationInfo(), null, false, product, null);

        _licenseHolderLogic = new LicenseHolderLogic(new LicenseFactory(DateTime.Now, licenseStorage: licenseStorage));

        CreateLicense(freeLicenseData, false);
    }
    
    /// <summary>
    /// The execution date is the last write time of the executing assembly file, and it is passed
    /// on to temporary and full licences.
    /// </summary>
    internal LicenseHolder(List<(Stream Stream, string Name)> licenseStreams, IReservedProvider reservedProvider, ILicenseStorage? licenseStorage = null, string product = "pilot-license")
    {
        _product = product;
        DateTime executiveDate = File.GetLastWriteTime(Assembly.GetExecutingAssembly().Location);

        _licenseHolderLogic = new LicenseHolderLogic(new LicenseFactory(executiveDate, reservedProvider, licenseStorage));
        Init(licenseStreams);
    }

    /// <summary>
    /// Streams added here get an empty file name.
    /// </summary>
    internal LicenseHolder(List<Stream> licenseStreams, LicenseFactory factory, string product = "pilot-license")
    {
        _product = product;
        _licenseHolderLogic = new LicenseHolderLogic(factory);
        Init(licenseStreams.Select(x => (x, "")).ToList());
    }

    internal LicenseHolder(List<(Stream Stream, string Name)> licenseStreams, LicenseFactory factory, string product = "pilot-license")
    {
        _product = product;
        _licenseHolderLogic = new LicenseHolderLogic(factory);
        Init(licenseStreams);
    }

    public Task<int> GetCurrentWorkplacesCountAsync(int licenseType)
    {
        return _licenseHolderLogic.GetCurrentWorkplacesCountAsync(licenseType);
    }

    public Task<List<int>> GetLicenseCodesAsync()
    {
        return Task.FromResult(_licenseHolderLogic.GetLicenseCodes());
    }

    public Task<List<int>> GetLicenseCodesAsync(Guid licenseId)
    {
        return Task.FromResult(_licenseHolderLogic.GetLicenseCodes(licenseId));
    }

    /// <summary>
    /// AddLicenseAsync does its work before returning a completed task, so waiting on it here
    /// returns at once.
    /// </summary>
    private void Init(List<(Stream Stream, string Name)> licenseStreams)
    {
        foreach (var (stream, name) in licenseStreams)
        {
            AddLicenseAsync(stream, name).GetAwaiter().GetResult();
        }
    }
    
    /// <summary>
    /// A verified licence is added as not corrupted. A LicenseDataException carries the parsed
    /// data. It is thrown for a failed signature here, or by the duplicate id or INN checks while
    /// adding. The data is then added again, marked corrupted, so a duplicate file still shows up
    /// as a corrupted licence. Any other exception is only logged and adds nothing.
    /// </summary>
    public Task AddLicenseAsync(Stream licenseStream, string name)
    {
        try
        {
            var licenseData = VerifyLicense(licenseStream, _product);
            licenseData.FileName = name;
            CreateLicense(licenseData, false);
        }
        catch (LicenseDataException e)
        {
            CreateLicense(e.LicenseData, true);
        }
        catch(Exception e)
        {
            Logger.Error("Failed to init license", e);
        }

        return Task.CompletedTask;
    }

    public Task RemoveLicensesAsync()
    {
        _licenseHolderLogic.RemoveLicenses();
        return Task.CompletedTask;
    }

    public Task RemoveLicenseAsync(Guid id)
    {
        _licenseHolderLogic.RemoveLicense(id);
        return Task.CompletedTask;
    }
    
    public Task<(List<UserSession>? Sessions, bool IsNew)> ConsumeAsync(UserSession userSession, List<ReservationRule>? reservationRules = null)
    {
        return _licenseHolderLogic.ConsumeAsync(userSession, reservationRules);
    }

    public Task CheckClientUpdatePermissionAsync()
    {
        _licenseHolderLogic.CheckClientUpdatePermission();
        return Task.CompletedTask;
    }

    public Task<List<LicenseDataEx>> GetLicenseDataExAsync()
    {
        return Task.FromResult(_licenseHolderLogic.GetLicenseDataEx());
    }

    /// <summary>
    /// Serializes each licence's data, as GetLicenseDataEx returns it, into XML bytes, one array
    /// per licence.
    /// </summary>
    public Task<List<byte[]>> GetLicenseDataAsync()
    {
        List<byte[]> data = new();
        foreach (var licenseDataEx in _licenseHolderLogic.GetLicenseDataEx())
        {
            using MemoryStream stream = new();
            licenseDataEx.ToXml(stream);
            data.Add(stream.ToArray());
        }
        
        return Task.FromResult(data);
    }

    public Task<IReadOnlyList<ConsumedLicense>> GetConsumedLicensesAsync(int licenseType, Guid licenseId)
    {
        return _licenseHolderLogic.GetConsumedLicensesAsync(licenseType, licenseId);
    }

    public Task<int> GetConsumedCountAsync(int licenseType, Guid licenseId)
    {
        return _licenseHolderLogic.GetConsumedCountAsync(licenseType, licenseId);
    }

    public Task<bool> ReleaseAsync(Guid sessionId, int licenseType)
    {
        return _licenseHolderLogic.ReleaseAsync(sessionId, licenseType);
    }

    public void CreateLicense(LicenseData licenseData, bool isCorrupted)
    {
        _licenseHolderLogic.AddLicense(licenseData, isCorrupted);
    }

    /// <summary>
    /// Validate license
    /// </summary>
    /// <param name="signedStream">Signed license stream</param>
    /// <param name="product">Product name</param>
    private LicenseData VerifyLicense(Stream signedStream, string product)
    {
        // The verification key is built from the embedded RSA key XML.
        RSA publicKey = RSA.Create();
        RSAKeyExtensions.FromXmlString(publicKey, "<RSAKeyValue><Modulus>psSs2eFjCZRHulg7q9oAiw/nigoudpspRcDmAPnnSMiXVGiKuUgq30OU8yl9Ip4Ych1N8CutS1VYoYOFIE/5EjVyHSbFUENQF1X3huH717NZBvM3dSvUhFKhKUrp6ppUmSjN9PDKLgVT6r7v+aurAnrTeaeYCYA5GcYWul3u9kIUXp0nLOSKnecZx9aYNkgWXJOiXwjrbQj7WTDSGJUoZiQKXBFfb2TXSE8Py80q9JDhB5MQdzUAxH6baTYEvJRLed0Krv2DH42y2CdsNmncn9EFdcAczriC81k/Rrc96H7anT01IJA5h7ZDJ5f6n30jNjWTj9fxCYbb85yxAQDCOQ==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>");

        // Whitespace is kept because the signature digest covers the exact text. The null resolver
        // stops Load from fetching external resources.
        XmlDocument signedXmlDocument = new XmlDocument { PreserveWhitespace = true, XmlResolver = null };
        signedXmlDocument.Load(signedStream);

        SignedXml signedXml = new SignedXml(signedXmlDocument);
        // Only the first Signature element anywhere in the document is checked.
        var nodeList = signedXmlDocument.GetElementsByTagName("Signature");
        if (nodeList.Count == 0)
            throw new LicenseException("not signed");

        signedXml.LoadXml((XmlElement)nodeList[0]);

        // The stream is rewound so that deserialization reads it from the start, which needs a
        // seekable stream.
        signedStream.Position = 0;
        LicenseData data;
        try
        {
            data = LicenseData.FromXml(signedStream, product);
        }
        catch (Exception e)
        {
            throw new LicenseException("deserialization", e);
        }

        // The revoke check runs before the signature check, so the data carried by a signature
        // failure is already marked revoked.
        CheckLicenseIdForRevoke(data);
        
        // A bad signature throws with the parsed data attached, and AddLicenseAsync turns that
        // into a corrupted licence.
        if (!signedXml.CheckSignature(publicKey))
            throw new LicenseDataException("not validated", data);

        return data;
    }

    private static void CheckLicenseIdForRevoke(LicenseData licenseData)
    {
        if (licenseData.Id == LicenseConstants.RevokedLicenseId)
        {
            // A revoked id has its validity end moved to DateTime.MinValue instead of the licence
            // being refused.
            licenseData.License.ValidTo = DateTime.MinValue;
        }
    }

    private static readonly ILog Logger = LogManager.GetLogger(typeof(LicenseHolder));
}
