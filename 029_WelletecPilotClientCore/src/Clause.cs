/*
 * Holds a fixed pair of a term and its Occur value, both set once in the constructor.
 */
namespace Welletec.Pilot.ClientCore
{
    public class Clause
    {
        public string Term { get; }
        public Occur Occur { get; }

        public Clause(string term, Occur occur)
        {
            Term = term;
            Occur = occur;
        }
    }
}
