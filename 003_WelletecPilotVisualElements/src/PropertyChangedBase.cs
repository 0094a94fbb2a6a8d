namespace Welletec.Pilot
{
    /// <summary>
    /// Caliburn.Micro's PropertyChangedBase with the all-properties notification the view models
    /// call by the name NotifyOfAllPropertiesChanged (Caliburn.Micro calls it Refresh).
    /// </summary>
    public class PropertyChangedBase : Caliburn.Micro.PropertyChangedBase
    {
        public void NotifyOfAllPropertiesChanged()
        {
            Refresh();
        }
    }
}
