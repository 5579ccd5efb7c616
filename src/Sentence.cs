/*
 * Base of all NMEA sentence kinds and their factory. Create classifies raw text with four regular
 * expressions and builds the matching subclass, passing along whether the checksum should be
 * verified. VerifySentence and ComputeChecksum implement the checksum as the XOR of the bytes
 * between the start delimiter and the asterisk. The result is written as two uppercase hex digits.
 */
using System.Text.RegularExpressions;
using WELNEVEL.SystemEx.Extension.ArrayExtensions;
using System;
using System.Text;
using GnssTool.NMEA.Sentences;
using WELNEVEL.SystemEx.Extension.StringExtensions;

namespace GnssTool.NMEA
{
    public abstract class Sentence
    {
        /// <summary>
        /// All four patterns are anchored and require the trailing CR LF, so a line must be passed
        /// with its terminator, as NmeaParser does; the checksum group is optional in each.
        /// </summary>
        protected const string PROPRIETARY_PATTERN = @"^(?<StartDelimiter>\!|\$)P(?<Code>[0-9A-Z]{3})(?<Data>[^\*]+)(\*(?<Checksum>[0-9A-F]{2}))?\r\n$";
        protected const string QUERY_PATTERN = @"^\$(?<SourceTalker>[0-9A-Z]{2})(?<TargetTalker>[0-9A-Z]{2})Q,(?<Data>[0-9A-Z]{3})(\*(?<Checksum>[0-9A-F]{2}))?\r\n$";
        protected const string PARAMETRIC_PATTERN = @"^\$(?<Talker>[0-9A-Z]{2})(?<Formater>[0-9A-Z]{3})((?<Data>(,[^,\*]*)*)(\*(?<Checksum>[0-9A-F]{2}))?)\r\n$";
        /// <summary>
        /// Comma fields before the last two go to Data; the final two are the encapsulated payload
        /// and a numeric fill-bit count.
        /// </summary>
        protected const string ENCAPSULATION_PATTERN = @"^\!(?<Talker>[0-9A-Z]{2})(?<Formater>[0-9A-Z]{3}),(?<Total>[0-9]+),(?<Number>[0-9]+),(?<Identifier>[0-9]*)(?<Data>(,[^,\*]*)*),(?<EncapsulatedData>[^,\*]*),(?<FillBits>[0-9]+)(\*(?<Checksum>[0-9A-F]{2}))?\r\n$";

        protected static readonly Regex proprietaryRegex = new Regex(PROPRIETARY_PATTERN);
        protected static readonly Regex queryRegex = new Regex(QUERY_PATTERN);
        protected static readonly Regex parametricRegex = new Regex(PARAMETRIC_PATTERN);
        protected static readonly Regex encapsulationRegex = new Regex(ENCAPSULATION_PATTERN);

        public enum SentenceTypes : int
        {
            Encapsulation,
            Parametric,
            Proprietary,
            Query,
            Unknown
        }

        public abstract SentenceTypes SentenceType { get; }
        public abstract string Address { get; }
        public abstract string StartDelimiter { get; }

        public static Sentence Create(string sentence)
        {
            return Create(sentence, true);
        }

        public static Sentence Create(string sentence, bool checksum)
        {
            switch (GetSentenseType(sentence))
            {
                case SentenceTypes.Encapsulation:
                    return new EncapsulationSentence(sentence, checksum);
                case SentenceTypes.Parametric:
                    return new ParametricSentence(sentence, checksum);
                case SentenceTypes.Proprietary:
                    return new ProprietarySentence(sentence, checksum);
                case SentenceTypes.Query:
                    return new QuerySentence(sentence, checksum);
                default:
                    throw new ValidSentenseException(sentence);
            }
        }

        protected static void VerifySentence(string sentence)
        {
            // The start delimiter is matched outside ChecksumData, so it is excluded from the XOR.
            Match m = Regex.Match(sentence, @"^(\!|\$)(?<ChecksumData>[^\*]+)(\*(?<Checksum>[0-9A-F]{2}))?\r\n$");
            if (!m.Success)
            {
                throw new ValidSentenseException(sentence);
            }
            string checksumData = m.Groups["ChecksumData"].Value;
            string checksum = m.Groups["Checksum"].Value;

            // Without a "*hh" suffix the Checksum group is empty and never equals the two-digit
            // result, so when checking is enabled a sentence lacking a checksum is rejected.
            if (ComputeChecksum(checksumData) != checksum)
            {
                throw new NMEAException("Checksum error", sentence);
            }
        }

        protected static SentenceTypes GetSentenseType(string sentence)
        {
            // Order matters: a sentence matching several patterns takes the first kind tested
            // here, so query and proprietary sentences are tested before the parametric form
            // that they also match.
            if (encapsulationRegex.IsMatch(sentence))
            {
                return SentenceTypes.Encapsulation;
            }
            else if (proprietaryRegex.IsMatch(sentence))
            {
                return SentenceTypes.Proprietary;
            }
            else if (queryRegex.IsMatch(sentence))
            {
                return SentenceTypes.Query;
            }
            else if (parametricRegex.IsMatch(sentence))
            {
                return SentenceTypes.Parametric;
            }
            return SentenceTypes.Unknown;
        }

        protected static string ComputeChecksum(string data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }
            if (data == "")
            {
                // VerifySentence never reaches this, because its pattern requires at least one
                // character of checksum data.
                throw new ArgumentException("Arguemnt can't be empty string");
            }

            byte[] chars = data.GetBytes();
            // The XOR is seeded with the first byte. For example, if GetBytes maps "AB" to the
            // ASCII bytes 0x41 and 0x42, the result is 0x03, formatted as "03".
            byte value = chars[0];
            for (int i = 1; i < chars.Length; i++)
            {
                value ^= chars[i];
            }
            return String.Format("{0:X2}", value);
        }
    }
}
