namespace GnssTool.NMEA
{
    /// <summary>
    /// Thrown for a sentence of no known form.
    /// </summary>
    public class ValidSentenseException : NMEAException
    {
        public ValidSentenseException(string sentence)
            : base("Is not valid sentence", sentence) { }
    }
}
