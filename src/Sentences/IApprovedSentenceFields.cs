namespace GnssTool.NMEA.Sentences
{
    /// <summary>
    /// Address fields of a sentence from the NMEA 0183 approved sentence list.
    /// </summary>
    public interface IApprovedSentenceFields
    {
        /// <summary>
        /// Gets the talker, e.g. "GP".
        /// </summary>
        string Talker { get; }

        /// <summary>
        /// Gets the formatter, e.g. "GGA".
        /// </summary>
        string Formatter { get; }
    }
}
