/*
 * Gathers the parts of one multi-sentence encapsulated message in order and reports when all have
 * arrived. Add checks each part through CanAdd, and the first part stored fixes the identifier and
 * total that later parts must match. Parts are kept sorted by number, so Children returns them in
 * order, and Formatter and Talker come from the first part.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GnssTool.NMEA.Sentences
{
    public class EncapsulationGroup : SentenceGroup<EncapsulationSentence>, IApprovedSentenceFields
    {
        private int _identifier;
        private int _total;
        private SortedList<int, EncapsulationSentence> _list = new SortedList<int, EncapsulationSentence>();

        public string Formatter => Children.Length > 0 ? Children[0].Formatter : null;

        public string Talker => Children.Length > 0 ? Children[0].Talker : null;

        public EncapsulationGroup(string startDelimiter, string address)
            : base(startDelimiter, address) { }

        public override Sentence.SentenceTypes SentenceType
        {
            get { return Sentence.SentenceTypes.Encapsulation; }
        }

        public override EncapsulationSentence[] Children
        {
            get { return _list.Select(x => x.Value).ToArray(); }
        }

        public override bool IsComplete
        {
            // Complete only when some part is held and the count equals the total taken from the
            // first part; a total of 2 needs parts 1 and 2.
            get { return _list.Count > 0 && _list.Count == _total; }
        }

        public override void Add(EncapsulationSentence sentence)
        {
            // Throws when any rule fails, so a rejected part is never stored.
            CanAdd(sentence, true);

            if (_list.Count == 0)
            {
                _identifier = sentence.Identifier;
                _total = sentence.Total;
            }

            _list.Add(sentence.Number, sentence);
        }

        public override bool CanAdd(EncapsulationSentence sentence, bool throwException = false)
        {
            try
            {
                if (StartDelimiter != sentence.StartDelimiter || Address != sentence.Address)
                    throw new IndexOutOfRangeException("Sentence id doesn't match");

                // Parts must arrive numbered 1, 2, 3 in turn; a repeated or skipped number fails
                // here.
                if (sentence.Number != _list.Count + 1)
                    throw new IndexOutOfRangeException("Sentence order is not correct");

                if (_list.Count > 0)
                {
                    if (_identifier != sentence.Identifier)
                        throw new ArgumentException("Sentence identifiers doesn't match");

                    if (_total != sentence.Total)
                        throw new ArgumentException("Sentence total numbers doesn't match");
                }
            }
            catch (Exception ex)
            {
                // With throwException false, every failure returns false instead.
                if (throwException)
                    throw ex;

                return false;
            }

            return true;
        }
    }
}
