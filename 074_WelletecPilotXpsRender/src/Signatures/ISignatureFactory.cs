/*
 * Central factory of the signing feature. It hands out the proxy, builder, request manager,
 * signing listener, data object provider and settings provider. It also saves an XPS stream with
 * injected content and lists the hashes of existing signatures.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.XpsRender.External;

namespace Welletec.Pilot.XpsRender.Signatures
{
    public interface ISignatureFactory
    {
        ISignatureProxy GetProxy();
        /// <summary>
        /// The builder is bound to the given signature manager and reports errors and loaded
        /// signatures to the two listeners passed in.
        /// </summary>
        ISignatureBuilder GetBuilder(IXpsSignatureManager xpsSignatureManager, IExceptionListener exceptionListener, ISignaturesLoadedListener loadedListener);
        ISignatureRequestManager GetSignatureRequestManager(ISignaturesLoadedListener signaturesLoadedListener);
        ISigningListener GetSigningListener(ISignaturesLoadedListener signaturesLoadedListener);       
        IDataObjectProvider GetDataObjectProvider();
        Task<MemoryStream> SaveXpsFileWithInjectionsAsync(Stream xpsStream);
        ISettingsProvider GetSettingsProvider();
        List<Md5> GetExistingSignaturesBodyForActualSnapshot();

    }
}
