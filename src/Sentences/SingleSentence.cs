/*
 * Base for standalone sentences. The constructor verifies the checksum when asked, and ToString
 * rebuilds the line from StartDelimiter and subclass-supplied data, appending a freshly computed
 * checksum and CR LF.
 */
using System;
using WELNEVEL.SystemEx;

namespace GnssTool.NMEA.Sentences
{
    public abstract class SingleSentence : Sentence
    {
        public abstract string Data
        {
            get;
            protected set;
        }

        #region Constructors
        public SingleSentence(string sentence, bool checksum)
        {
            if (checksum)
            {
                // This base constructor runs before any deriving constructor's body, so a bad
                // checksum throws before the subclass parses its fields.
                VerifySentence(sentence);
            }
        }
        #endregion

        #region Methods
        protected abstract string GetChecksumData();
        #endregion

        #region ToString()
        public override string ToString()
        {
            string checksumData = GetChecksumData();
            return String.Format("{0}{1}*{2}\r\n", StartDelimiter, checksumData, ComputeChecksum(checksumData));
        }
        #endregion
    }
}
