/*
 * Maps two Russian state names to the English values 'Exists' and 'Design' through the inherited
 * _dictionary.
 */
namespace Welletec.Pilot.Converter.Cache
{
    public class StatesDictionary : CustomDictionary
    {
        public StatesDictionary()
        {
            _dictionary.Add("Существует", "Exists");
            _dictionary.Add("Проектирование", "Design");
        }
    }
}
