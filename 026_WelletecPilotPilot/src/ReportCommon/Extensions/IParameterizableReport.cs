namespace Welletec.Pilot.ReportCommon.Extensions
{
    /// <summary>
    /// A report that carries parameters set for one build besides its own: set by name, read back
    /// as the type asked for (nothing, or the type's default, when the name holds another type),
    /// cleared when the build ends.
    /// </summary>
    public interface IParameterizableReport
    {
        void SetCustomParameter(string name, object value);
        T GetCustomParameter<T>(string name);
        bool TryGetCustomParameter<T>(string name, out T value);
        void ClearCustomParameters();
    }
}
