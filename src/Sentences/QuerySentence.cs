namespace GnssTool.NMEA.Sentences
{
    /// <summary>
    /// A request from one talker to another for a sentence, e.g. "$CCGPQ,GGA".
    /// </summary>
    public class QuerySentence : SingleSentence
    {
        /// <summary>
        /// Gets the talker that asks
        /// </summary>
        public string SourceTalker
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the talker that is asked
        /// </summary>
        public string TargetTalker
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the formatter asked for
        /// </summary>
        public override string Data
        {
            get;
            protected set;
        }

        internal QuerySentence(string sentence, bool checksum) : base(sentence, checksum)
        {
            var result = Sentence.queryRegex.Match(sentence);

            if (!result.Success)
                throw new NMEAException("Is not valid QuerySentence", sentence);

            SourceTalker = result.Groups["SourceTalker"].Value;
            TargetTalker = result.Groups["TargetTalker"].Value;
            Data = result.Groups["Data"].Value;
        }

        public override Sentence.SentenceTypes SentenceType
        {
            get { return Sentence.SentenceTypes.Query; }
        }

        public override string Address
        {
            get { return SourceTalker + TargetTalker + "Q"; }
        }

        public override string StartDelimiter
        {
            get { return "$"; }
        }

        protected override string GetChecksumData()
        {
            return SourceTalker + TargetTalker + "Q," + Data;
        }
    }
}
