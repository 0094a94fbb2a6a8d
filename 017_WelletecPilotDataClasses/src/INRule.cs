/*
 * Rule with fixed id whose change type and file extension are settable.
 */
using System;

namespace Welletec.Pilot.DataClasses
{
    public interface INRule : IProvideDto<DRule>
    {
        Guid Id { get; }

        ChangeType ChangeType { get; set; }

        string FileExtension { get; set; }
    }
}
