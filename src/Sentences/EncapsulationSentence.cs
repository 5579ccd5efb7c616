using System.Text.RegularExpressions;
using WELNEVEL.SystemEx.Extension.StringExtensions;

namespace GnssTool.NMEA.Sentences
{
    /// <summary>
    /// One "!"-delimited part of a possibly multi-part encapsulated message. Total, Number and
    /// Identifier tie the parts together in EncapsulationGroup.
    /// </summary>
    public class EncapsulationSentence : ApprovedSentence
    {
        /// <summary>
        /// Gets the total number of sentences being transmitted
        /// </summary>
        public int Total
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the number of the actual sentence
        /// </summary>
        public int Number
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the sequential message identifier
        /// </summary>
        public int Identifier
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the number of filling bits to append at the end of encapsulated data
        /// </summary>
        public int FillBits
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the encapsulated data
        /// </summary>
        public string EncapsulatedData
        {
            get;
            set;
        }

        internal EncapsulationSentence(string sentence) : this(sentence, true) { }
        internal EncapsulationSentence(string sentence, bool checksum) : base(sentence, checksum)
        {
            // The whole sentence must match the encapsulation pattern, or construction fails with
            // NMEAException.
            var result = Sentence.encapsulationRegex.Match(sentence);

            if (!result.Success)
                throw new NMEAException("Is not valid EncapsulationSentence", sentence);

            Talker = result.Groups["Talker"].Value;
            Formatter = result.Groups["Formater"].Value;

            Total = result.Groups["Total"].Value.ParseInt();
            Number = result.Groups["Number"].Value.ParseInt();
            Identifier = result.Groups["Identifier"].Value.ParseInt(int.MinValue);

            FillBits = result.Groups["FillBits"].Value.ParseInt();
            EncapsulatedData = result.Groups["EncapsulatedData"].Value;
            Data = result.Groups["Data"].Value;
        }

        public override Sentence.SentenceTypes SentenceType
        {
            get { return Sentence.SentenceTypes.Encapsulation; }
        }

        public override string StartDelimiter
        {
            // Always "!". EncapsulationGroup rejects parts whose delimiter differs from its own.
            get { return "!"; }
        }

        protected override string GetChecksumData()
        {
            // Rebuilds the checksummed text from parsed fields in order. Talker "AI", formatter
            // "VDM", total 2, number 1 and identifier 3 give "AIVDM,2,1,3", then Data, a comma,
            // the payload, a comma and the fill bits. Data follows the identifier with no comma.
            // An empty identifier (kept as int.MinValue) is written back as an empty field.
            return string.Format("{0}{1},{2},{3},{4}{5},{6},{7}", Talker, Formatter, Total, Number, Identifier == int.MinValue ? "" : Identifier.ToString(), Data, EncapsulatedData, FillBits);
        }
    }
}
