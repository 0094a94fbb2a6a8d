/*
 * Lists three call kinds, Get, Call and CallAsync, which take the default values 0, 1 and 2.
 */
namespace Welletec.Pilot.LocalStorage.CallRecorder
{
    public enum CallKind
    {
        Get,
        Call,
        CallAsync
    }
}
