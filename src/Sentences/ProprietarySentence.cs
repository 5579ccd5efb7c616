namespace GnssTool.NMEA.Sentences
{
    /// <summary>
    /// A manufacturer's sentence, e.g. "$PGRME,...": "P", a three-character code, then its data.
    /// </summary>
    public class ProprietarySentence : SingleSentence
    {
        /// <summary>
        /// Gets the manufacturer code, e.g. "GRM"
        /// </summary>
        public string Code
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the data that follows the code
        /// </summary>
        public override string Data
        {
            get;
            protected set;
        }

        internal ProprietarySentence(string sentence, bool checksum) : base(sentence, checksum)
        {
            var result = Sentence.proprietaryRegex.Match(sentence);

            if (!result.Success)
                throw new NMEAException("Is not valid ProprietarySentence", sentence);

            StartDelimiter = result.Groups["StartDelimiter"].Value;
            Code = result.Groups["Code"].Value;
            Data = result.Groups["Data"].Value;
        }

        public override Sentence.SentenceTypes SentenceType
        {
            get { return Sentence.SentenceTypes.Proprietary; }
        }

        public override string Address
        {
            get { return "P" + Code; }
        }

        public override string StartDelimiter { get; }

        protected override string GetChecksumData()
        {
            return "P" + Code + Data;
        }
    }
}
