namespace Welletec.Pilot.Client.Signature
{
    /// <summary>
    /// The person id that stands for nobody on a position, as PilotSignatureProxy.GetPersonOnPosition
    /// gives it (-1, the default person of an organisation unit).
    /// </summary>
    static class UnknownUserPosition
    {
        public const int Id = -1;
    }
}
