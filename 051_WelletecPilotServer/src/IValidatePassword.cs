/*
 * Checks a password for any IAuthUser type and returns a bool asynchronously.
 */
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server
{
  interface IValidatePassword<T> where T : IAuthUser
  {
    Task<bool> ValidateAsync(T user, string password);
  }
}
