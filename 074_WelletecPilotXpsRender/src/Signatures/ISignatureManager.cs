using System.Collections.ObjectModel;
using System.Windows.Documents.Serialization;
using System.Windows.Xps.Packaging;
using Welletec.Pilot.XpsRender.External;

namespace Welletec.Pilot.XpsRender.Signatures
{
    /// <summary>
    /// Интерфейс службы по установке и проверке подписи
    /// </summary>
    public interface ISignatureManager
    {
        /// <summary>
        /// Метод установки подписи
        /// </summary>
        void Sign(SignatureHandler handler);

    }


    /// <summary>
    /// Signature operations on an XPS document. Most members take the document as a stream, but
    /// RemoveSignatures works on an opened Package and RemoveSignatureDefinitions on an opened
    /// XpsDocument, so opening and closing those stay with the caller.
    /// </summary>
    public interface IXpsSignaturesHelper
    {
        /// <summary>
        /// Получает параметры для отрисовки подписи в окне просмотра
        /// </summary>
        /// <param name="xpsStream">содержимое документа в формате xps</param>
        Collection<SignatureDisplayParams> GetSignatureDisplayParams(System.IO.Stream xpsStream);

        /// <summary>
        /// Устанавливает подпись на страницу
        /// </summary>
        /// <param name="signatureDisplayParamses">параметры отрисовки подписей</param>
        /// <param name="xpsStream">содержимое документа в формате xps</param>
        /// <returns>параметры отрисовки подписей</returns>
        Collection<SignatureDisplayParams> SignAs(System.Collections.Generic.IList<SignatureDisplayParams> signatureDisplayParamses, System.IO.Stream xpsStream);

        /// <summary>
        /// Adds the given signature definitions to the document in xpsStream. Unlike SignAs, it
        /// returns no display parameters.
        /// </summary>
        void AddDefinitions(System.Collections.Generic.IList<XpsSignatureDefinition> signatureDefinitions, System.IO.Stream xpsStream);

        /// <summary>
        /// Устанавливает подпись
        /// </summary>
        /// <param name="digitalSignatures">массив ЭП</param>
        /// <param name="xpsStream">содержимое документа в формате xps</param>
        SignResult MergeDigitalSignatures(System.Collections.Generic.IList<DigitalSignature> digitalSignatures, System.IO.Stream xpsStream);

        /// <summary>
        /// Удаляет подписи и определения подписей с документа
        /// </summary>
        /// <param name="xpsStream">содержимое документа в формате xps</param>
        bool RemoveSignaturesAndDefinitions(System.IO.Stream xpsStream);

        /// <summary>
        /// Удаляет подписи с документа
        /// </summary>
        /// <param name="package">пакет документа</param>
        void RemoveSignatures(System.IO.Packaging.Package package);

        /// <summary>
        /// Удаляет определения подписей с документа
        /// </summary>
        /// <param name="xpsDoc">документ</param>
        void RemoveSignatureDefinitions(XpsDocument xpsDoc);

        /// <summary>
        /// Проверяет наличие подписей в документе
        /// </summary>
        bool HasSignatures(System.IO.Stream xpsStream);

        /// <summary>
        /// Устанавливает подпись без запроса на сервер, на основе стороннего провайдера
        /// </summary>
        /// <param name="xpsStream">содержимое документа в формате xps</param>
        /// <returns>параметры отрисовки подписей</returns>
        Collection<SignatureDisplayParams> SignAsWithoutRequest(System.IO.Stream xpsStream);

        ISignatureProxy Proxy { get; }
    }
}
