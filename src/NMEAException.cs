using System;

namespace GnssTool.NMEA
{
    /// <summary>
    /// Thrown for a sentence that can't be read, e.g. one with a wrong checksum.
    /// </summary>
    public class NMEAException : Exception
    {
        /// <summary>
        /// Gets the sentence text.
        /// </summary>
        public string Sentence { get; private set; }

        public NMEAException(string message, string sentence)
            : base(message)
        {
            Sentence = sentence;
        }
    }
}
