using System;

namespace Welletec.Pilot.DataClasses
{
    /// <summary>
    /// Obsolete, but INSignatureRequest extends it, so these members stay on requests.
    /// </summary>
    [Obsolete("Use the INSignatureRequest instead")]
    public interface INSignature
    {
        Guid Id { get; }

        /// <summary>
        /// Marked obsolete, with no replacement named.
        /// </summary>
        [Obsolete]
        Guid DatabaseId { get; }

        int PositionId { get; }

        string Role { get; }
        /// <summary>
        /// Signature in form 'person@position (hex-form-of-cert-thumbprint)'
        /// </summary>
        [Obsolete("Use the Signs property instead")]
        string Sign { get; }
        /// <summary>
        /// A string, held separately from PositionId.
        /// </summary>
        string RequestedSigner { get; }
        /// <summary>
        /// Является ли подпись дополнительной
        /// </summary>
        bool IsAdditional { get; }
        /// <summary>
        /// ID объекта (по факту, узла), которому принадлежат запросы на подпись
        /// т.к. каждому объекту по сути принадлежит один файл, получаем возможность достать
        /// все DSignatureRequests для конкретного файла
        /// </summary>
        Guid ObjectId { get; }
    }
}
