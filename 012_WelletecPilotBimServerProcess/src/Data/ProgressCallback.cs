namespace Welletec.Pilot.BimServer.Process.Data
{
    /// <summary>
    /// Progress of the native converter (IfcC3DConverter): the stage, its percentage and the error
    /// text of an error stage; returning false asks the converter to stop.
    /// </summary>
    public delegate bool ProgressCallback(int stage, int percentage, string error);
}
