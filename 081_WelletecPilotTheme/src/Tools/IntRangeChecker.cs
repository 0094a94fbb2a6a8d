namespace Welletec.Pilot.Theme.Tools
{
    /// <summary>
    /// An inclusive range of whole numbers for the validation rules, with the message they show
    /// for a number outside it.
    /// </summary>
    public class IntRangeChecker
    {
        public int Minimum { get; set; }

        public int Maximum { get; set; }

        public string ErrorMessage { get; set; }
    }
}
