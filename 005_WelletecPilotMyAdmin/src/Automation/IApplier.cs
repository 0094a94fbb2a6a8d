/*
 * Contract that checks C# source asynchronously and returns a ScriptValidationResult, plus a
 * separate Apply call that takes no arguments and returns nothing.
 */
using Welletec.Pilot.DataClasses;
using System.Threading.Tasks;

namespace Welletec.Pilot.MyAdmin.Automation
{
    public interface IApplier
    {
        Task<ScriptValidationResult> ValidateCSharpAsync(string csharpCode);

        void Apply();
    }
}
