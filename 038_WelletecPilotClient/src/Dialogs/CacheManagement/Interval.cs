/*
 * Pairs a display name with an integer for a check-interval choice; Save stores IntervalInt in the
 * client settings.
 */
namespace Welletec.Pilot.Client.Dialogs.CacheManagement
{
    public class Interval
    {
        private string _name;
        private int _intervalInt;

        public Interval(string n, int inter)
        {
            _name = n;
            _intervalInt = inter;
        }

        public string Name => _name;

        public int IntervalInt => _intervalInt;
    }
}
