/*
 * Turns the byte stream of one source into NMEA sentences. Each received chunk is decoded to text
 * and appended to a string buffer. Every complete line ending in CR LF is cut off and passed to
 * ParseSentence. That method builds a Sentence, raises CorrectSentence and ParsedSentence, and
 * reassembles multi-part encapsulation sentences into groups that are raised again once complete.
 * Lines that fail to parse raise InvalidSentence.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Text;
using System.IO;
using WELNEVEL.SystemEx;
using WELNEVEL.SystemEx.Extension.ArrayExtensions;
using WELNEVEL.SystemEx.Extension;
using GnssTool.NMEA.Sentences;
using NLog;

namespace GnssTool.NMEA
{
    /// <summary>
    /// NmeaParser
    /// </summary>
    public class NmeaParser : Parser
    {
        #region Constants
        const string TERMINATION_DELIMITER = "\r\n";
        #endregion

        #region Fields
        static readonly Logger logger = LogManager.GetCurrentClassLogger();
        private volatile object _locker = new object();
        /// <summary>
        /// Holds decoded text not yet terminated by CR LF; the tail after the last delimiter waits
        /// here for the next chunk.
        /// </summary>
        private string _buffer = "";
        /// <summary>
        /// False after construction and after each reset, so the first line extracted afterwards is
        /// dropped because it may begin mid-sentence.
        /// </summary>
        private bool _initialized = false;
        /// <summary>
        /// Holds the in-progress multi-part groups; there is at most one per address, since a new
        /// part number 1 replaces the old group.
        /// </summary>
        private List<EncapsulationGroup> _encapsulationComposites = new List<EncapsulationGroup>();
        #endregion

        #region Events
        public event NmeaEventHandler<string> CorrectSentence;
        public event NmeaEventHandler<string> InvalidSentence;
        public event NmeaEventHandler<Sentence> ParsedSentence;
        #endregion

        #region Properties
        public int BufferLimit { get; set; }
        public bool IsChecksumEnabled { get; set; }
        #endregion

        #region Constructors
        #region NmeaParser(SourceHandler source)
        public NmeaParser(SourceHandler source)
            : base(source)
        {
            // A buffer length in characters; once it is exceeded, the next chunk causes the whole
            // buffer to be discarded.
            BufferLimit = 512;
            IsChecksumEnabled = true;

        }
        #endregion
        #endregion

        #region Implementation

        #region Receiving data handler
        protected override void AddData(byte[] data)
        {
            // This check runs before appending. With the limit of 512, a 513-character buffer that
            // still lacks CR LF is reported whole as one invalid sentence and cleared. The next
            // line is then dropped as the first after the reset.
            if (_buffer.Length > BufferLimit)
            {
                OnInvalidSentence(_buffer);
                ResetBuffer();
            }
            lock (_locker)
            {
                // push to buffer
                _buffer += data.GetString();
                // check full sentence
                if (_buffer.Contains(TERMINATION_DELIMITER))
                {
                    string sentence;
                    // try parse sentences from buffer
                    do
                    {
                        // Each pass takes the text up to and including the first CR LF. For
                        // example, "GGA*1F\r\n$GPRMC,...*2A\r\n$GP" yields "GGA*1F\r\n" and then
                        // "$GPRMC,...*2A\r\n", and "$GP" stays buffered.
                        sentence = _buffer.Substring(0, _buffer.IndexOf(TERMINATION_DELIMITER) + TERMINATION_DELIMITER.Length);
                        _buffer = _buffer.Substring(_buffer.IndexOf(TERMINATION_DELIMITER) + TERMINATION_DELIMITER.Length);
                        if (_initialized) // preventing from parsing incomplete sentence
                        {
                            // ParseSentence runs inside the lock, so subscribers to this parser's
                            // events are called while the lock is held.
                            ParseSentence(sentence);
                        }
                        _initialized = true;
                    }
                    while (_buffer.Contains(TERMINATION_DELIMITER));
                }
            }
        }
        #endregion
        #region ResetBuffer()
        protected void ResetBuffer()
        {
            lock (_locker)
            {
                _buffer = "";
                _initialized = false;
                logger.Warn("ID={0} => Buffer was reset", Source.Name);
            }
        }
        #endregion
        #region ParseSentence(string sentence)
        protected void ParseSentence(string sentence)
        {
            try
            {
                // Create throws ValidSentenseException for text matching no pattern, or
                // NMEAException on a checksum mismatch; the catch blocks below turn both into
                // InvalidSentence.
                Sentence parsed = Sentence.Create(sentence, IsChecksumEnabled);
                // Raised for every sentence Create accepts, including individual encapsulation
                // parts; a completed group is raised once more, separately, below.
                OnCorrectSentence(sentence);
                OnParsedSentence(parsed);

                // 'encapsulation' sentence handling
                if (parsed is EncapsulationSentence es)
                {
                    // Groups are matched by Address; Find returns null when no group is open for
                    // this address.
                    EncapsulationGroup composite = _encapsulationComposites.Find(x => x.Address == es.Address);

                    if (es.Number == 1) // new composite
                    {
                        _encapsulationComposites.Remove(composite); // remove incompleted previous one        
                        composite = new EncapsulationGroup(es.StartDelimiter, es.Address);
                        _encapsulationComposites.Add(composite);
                        composite.Add(es);
                    }
                    else if (es.Number > 1)
                    {
                        // If CanAdd rejects the part, the group is dropped. Later parts for that
                        // address are then discarded until a new part number 1 arrives.
                        if (composite != null && composite.CanAdd(es, false))
                        {
                            composite.Add(es);
                        }
                        else
                        {
                            // remove break-composite
                            _encapsulationComposites.Remove(composite);
                            composite = null;
                        }
                    }
                    else
                    {
                        // Reached for part numbers below 1. By then the line has already raised
                        // CorrectSentence and ParsedSentence, and this throw also raises
                        // InvalidSentence for it.
                        throw new NMEAException("Encapsulation sentence number value is out of range", sentence);
                    }
                    // The finished group is removed before it is raised as one more
                    // ParsedSentence, so a later part number 1 for the same address starts a new
                    // group.
                    if (composite != null && composite.IsComplete)
                    {
                        _encapsulationComposites.Remove(composite);
                        OnParsedSentence(composite);
                    }
                }
            }
            catch (ValidSentenseException)
            {
                OnInvalidSentence(sentence);
            }
            catch (NMEAException)
            {
                OnInvalidSentence(sentence);
            }
            catch (Exception e)
            {
                // Any other failure is logged and swallowed, so the loop in AddData keeps draining
                // the rest of the buffer.
                logger.Error(e.Message);
                logger.TraceException(e.Message, e);
            }
        }
        #endregion
        #region OnInvalidSentence(string sentence)
        /// <summary>
        /// Subscriber exceptions are caught and logged here and in the two raisers below, so a
        /// failing handler cannot stop parsing of the remaining lines.
        /// </summary>
        protected void OnInvalidSentence(string sentence)
        {
            try
            {
                if (InvalidSentence != null)
                {
                    InvalidSentence(Source, sentence);
                }
            }
            catch (Exception e)
            {
                logger.Error(e, e.Message);
            }
        }
        #endregion
        #region OnCorrectSentence(string sentence)
        protected void OnCorrectSentence(string sentence)
        {
            try
            {
                if (CorrectSentence != null)
                {
                    CorrectSentence(Source, sentence);
                }
            }
            catch (Exception e)
            {
                logger.Error(e, e.Message);
            }
        }
        #endregion
        #region OnParsedSentence(Sentence sentence)
        protected void OnParsedSentence(Sentence sentence)
        {
            try
            {
                if (ParsedSentence != null)
                {
                    ParsedSentence(Source, sentence);
                }
            }
            catch (Exception e)
            {
                logger.Error(e, e.Message);
            }
        }
        #endregion
        #endregion
    }
}
