/*
 * Merges several NMEA data sources into one set of events. Each added source gets its own
 * NmeaParser, and the source-to-parser pairs sit in one dictionary guarded by a single lock. The
 * caster subscribes to each source's raw Received event and to its parser's sentence and timeout
 * events. It re-raises each of these on its own events, with the originating source as sender.
 * Checksum and timeout settings are copied into each parser as it is added and pushed to existing
 * parsers when they change. Removing a source, clearing, or disposing unsubscribes those handlers
 * and disposes the parser.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Collections.Concurrent;
using WELNEVEL.SystemEx;
using WELNEVEL.SystemEx.Extension.ArrayExtensions;
using WELNEVEL.SystemEx.Extension;
using System.Threading;

namespace GnssTool.NMEA
{
    public class NmeaCaster : Disposable
    {
        #region Fields
        /// <summary>
        /// The handler delegates are created once in the constructor and kept, so the same
        /// instances can later be passed to -= when a source or parser is detached.
        /// </summary>
        private NmeaEventHandler<byte[]> _raw_handler;
        private NmeaEventHandler<string> _correctSentence_handler;
        private NmeaEventHandler<string> _invalidSentence_handler;
        private NmeaEventHandler<Sentence> _parsedSentence_handler;
        private NmeaEventHandler<bool> _timeout_handler;
        /// <summary>
        /// Starts at 0, and a parser clamps anything below one second up to one second, so parsers
        /// added before this is set time out after 1000 ms.
        /// </summary>
        private int _timeoutInterval;
        private volatile object _locker = new object();
        /// <summary>
        /// Maps each registered source to the parser created for it; Sources reports the keys and
        /// Parsers reports the values.
        /// </summary>
        private Dictionary<SourceHandler, NmeaParser> _sources = new Dictionary<SourceHandler, NmeaParser>();
        private bool _isChecksumEnabled = true;
        #endregion

        #region Events
        public event NmeaEventHandler<string> CorrectSentence;
        public event NmeaEventHandler<string> InvalidSentence;
        public event NmeaEventHandler<Sentence> ParsedSentence;
        public event NmeaEventHandler<byte[]> Raw;
        public event NmeaEventHandler<bool> Timeout;
        #endregion

        #region Constructors
        public NmeaCaster()
        {
            _raw_handler = new NmeaEventHandler<byte[]>(source_Received);
            _correctSentence_handler = new NmeaEventHandler<string>(parser_CorrectSentence);
            _invalidSentence_handler = new NmeaEventHandler<string>(parser_InvalidSentence);
            _parsedSentence_handler = new NmeaEventHandler<Sentence>(parser_ParsedSentence);
            _timeout_handler = new NmeaEventHandler<bool>(parser_Timeout);
        }

        public NmeaCaster(SourceHandler[] sources)
            : this()
        {
            // The private setter clears any existing sources and then adds each entry, so a null
            // array leaves the caster with no sources.
            Sources = sources;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Get or Set Sources
        /// </summary>
        public SourceHandler[] Sources
        {
            get
            {
                lock (_locker)
                {
                    // Returns a copy, so callers can enumerate it without holding the lock while
                    // sources are added or removed.
                    return _sources.Keys.ToArray();
                }
            }
            private set
            {
                lock (_locker)
                {
                    // The Monitor lock is re-entrant, so the nested locks taken in ClearSources
                    // and AddSource do not block this clear-then-add sequence.
                    ClearSources();
                    if (value != null)
                    {
                        foreach (var item in value)
                        {
                            AddSource(item);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Get Parsers
        /// </summary>
        public NmeaParser[] Parsers
        {
            get
            {
                lock (_locker)
                {
                    return _sources.Values.ToArray();
                }
            }
        }

        /// <summary>
        /// Get or Set whether checksum validation/computation is enabled (applies for parsers and input sentences)
        /// Default value: true.
        /// </summary>
        public bool IsChecksumEnabled
        {
            get
            {
                return _isChecksumEnabled;
            }
            set
            {
                if (_isChecksumEnabled != value)
                {
                    _isChecksumEnabled = value;
                    // Parsers returns a snapshot array, so this loop updates only the parsers
                    // attached at that moment; parsers added later copy the value in AddSource.
                    Parsers.ForEach(p => p.IsChecksumEnabled = _isChecksumEnabled);
                }
            }
        }

        /// <summary>
        /// Get or Set TimeoutInterval (in seconds).
        /// </summary>
        public int TimeoutInterval
        {
            get
            {
                return _timeoutInterval;
            }
            set
            {
                if (_timeoutInterval != value)
                {
                    _timeoutInterval = value;
                    // Works the same way as IsChecksumEnabled; each parser converts the seconds to
                    // milliseconds and clamps values below one to one second.
                    Parsers.ForEach(p => p.TimeoutInterval = _timeoutInterval);
                }
            }
        }
        #endregion    

        #region Methods
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Detaches and disposes every parser, so no parser timer keeps firing and no
                // source keeps calling back into this instance.
                ClearSources();
            }
        }

        /// <summary>
        /// Remove all sources
        /// </summary>
        public virtual void ClearSources()
        {
            lock (_locker)
            {
                // Iterates a snapshot of the keys because RemoveSource deletes entries from the
                // dictionary, which would otherwise invalidate the enumeration.
                foreach (var item in _sources.Keys.ToArray())
                {
                    RemoveSource(item);
                }
                _sources.Clear();
            }
        }

        /// <summary>
        /// Add source
        /// </summary>
        /// <param name="source"></param>
        public virtual void AddSource(SourceHandler source)
        {
            source.ThrowIfNull(() => source);

            // This subscription happens before the parser exists, and the parser's base
            // constructor subscribes to the same event. Multicast delegates run in subscription
            // order, so for each chunk Raw is raised before the parser buffers the bytes.
            source.Received += _raw_handler;
            NmeaParser parser = new NmeaParser(source);
            parser.IsChecksumEnabled = IsChecksumEnabled;
            parser.TimeoutInterval = TimeoutInterval;
            parser.CorrectSentence += _correctSentence_handler;
            parser.InvalidSentence += _invalidSentence_handler;
            parser.ParsedSentence += _parsedSentence_handler;
            parser.Timeout += _timeout_handler;

            lock (_locker)
            {
                // Dictionary.Add throws ArgumentException if this source is already registered.
                _sources.Add(source, parser);
            }
        }

        /// <summary>
        /// Remove source
        /// </summary>
        /// <param name="source"></param>
        public virtual void RemoveSource(SourceHandler source)
        {
            if (_sources.ContainsKey(source))
            {
                lock (_locker)
                {
                    // The key is checked again under the lock because another thread may remove
                    // the source between the first check and taking the lock.
                    if (_sources.ContainsKey(source))                                        
                    {
                        source.Received -= _raw_handler;
                        NmeaParser parser = _sources[source];
                        parser.IsChecksumEnabled = IsChecksumEnabled;
                        parser.CorrectSentence -= _correctSentence_handler;
                        parser.InvalidSentence -= _invalidSentence_handler;
                        parser.ParsedSentence -= _parsedSentence_handler;
                        parser.Timeout -= _timeout_handler;
                        // Disposing the parser stops its timeout timer and unsubscribes it from
                        // the source's Received event.
                        parser.Dispose();
                        _sources.Remove(source);
                    }
                }
            }
        }

        /// <summary>
        /// Remove source by id
        /// </summary>
        /// <param name="id"></param>
        public virtual void RemoveSource(string id)
        {
            // GetSource throws instead of returning null when no name matches, so removing an
            // unknown id fails with that exception.
            RemoveSource(GetSource(id));
        }

        /// <summary>
        /// Get source by id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public virtual SourceHandler GetSource(string id)
        {
            lock (_locker)
            {
                // string.Equals here is ordinal and case-sensitive. First returns the earliest
                // match if several sources share a name, and throws InvalidOperationException if
                // none does.
                return _sources.First(s => s.Key.Name.Equals(id)).Key;
            }
        }

        public NmeaParser GetParser(SourceHandler source)
        {
            NmeaParser result;
            lock (_locker)
            {
                // Returns null for a source that was never added or has already been removed.
                return _sources.TryGetValue(source, out result) ? result : null;
            }
        }
        #endregion

        #region Handlers
        /// <summary>
        /// Forwards the raw bytes unchanged, with the originating source as sender, so one
        /// subscriber can tell the sources apart.
        /// </summary>
        private void source_Received(SourceHandler sender, byte[] e)
        {
            if (Raw != null)
            {
                Raw(sender, e);
            }
        }

        /// <summary>
        /// A parser raises Timeout only when its state changes: true when its source goes silent,
        /// false when data resumes.
        /// </summary>
        private void parser_Timeout(SourceHandler sender, bool e)
        {
            if (Timeout != null)
            {
                Timeout(sender, e);
            }
        }

        private void parser_ParsedSentence(SourceHandler sender, Sentence e)
        {
            if (ParsedSentence != null)
            {
                ParsedSentence(sender, e);
            }
        }

        private void parser_InvalidSentence(SourceHandler sender, string e)
        {
            if (InvalidSentence != null)
            {
                InvalidSentence(sender, e);
            }
        }

        private void parser_CorrectSentence(SourceHandler sender, string e)
        {
            if (CorrectSentence != null)
            {
                CorrectSentence(sender, e);
            }
        }
        #endregion
    }
}
