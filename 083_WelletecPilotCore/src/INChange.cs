/*
 * Pairs the old and new INObject states of one change; DChange is its DTO.
 */
using Welletec.Pilot.DataClasses;
namespace Welletec.Pilot.Core
{
    public interface INChange : IProvideDto<DChange>
    {
        INObject Old { get; }
        INObject New { get; }
    }
}
