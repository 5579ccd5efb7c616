/*
 * Parses a "$" sentence of the approved list with the shared parametricRegex, keeping its talker,
 * formatter and data, and gives the caster-facing type, delimiter and checksum input.
 */
namespace GnssTool.NMEA.Sentences
{
    /// <summary>
    /// A "$"-delimited sentence of the approved list, e.g. "$GPGGA,...".
    /// </summary>
    public class ParametricSentence : ApprovedSentence
    {
        internal ParametricSentence(string sentence, bool checksum) : base(sentence, checksum)
        {
            // A text the regex doesn't match throws NMEAException after the base constructor has
            // already run with the checksum flag.
            var result = Sentence.parametricRegex.Match(sentence);

            if (!result.Success)
                throw new NMEAException("Is not valid ParametricSentence", sentence);

            Talker = result.Groups["Talker"].Value;
            Formatter = result.Groups["Formater"].Value;
            Data = result.Groups["Data"].Value;
        }

        public override Sentence.SentenceTypes SentenceType
        {
            get { return Sentence.SentenceTypes.Parametric; }
        }

        public override string StartDelimiter
        {
            get { return "$"; }
        }

        protected override string GetChecksumData()
        {
            // The checksum input is rebuilt from the three parsed parts and leaves out the "$"
            // delimiter.
            return Talker + Formatter + Data;
        }
    }
}
