/*
 * Checks how NmeaParser turns a byte stream from a source into events: joining chunks, dropping
 * the first piece, limiting its buffer, rebuilding multi-part messages and reporting silence. Each
 * test drives the parser through TestSource, whose Send raises Received on the calling thread, so
 * assertions can follow a Send directly.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using GnssTool.NMEA.Sentences;
using Xunit;

namespace GnssTool.NMEA.Tests
{
    public class NmeaParserTests
    {
        const string GGA = "$GPGGA,123519,4807.038,N,01131.000,E,1,08,0.9,545.4,M,46.9,M,,*47\r\n";
        const string VDM1 = "!AIVDM,2,1,3,B,55P5TL01VIaAL@7WKO@mBplU@<PDhh000000001S;AJ::4A80?4i@E53,0*3E\r\n";
        const string VDM2 = "!AIVDM,2,2,3,B,1@0000000000000,2*55\r\n";

        #region Split a byte stream into sentences
        [Fact]
        public void ParserJoinsChunksAndDropsFirstPiece()
        {
            var source = new TestSource("test");
            var parser = new NmeaParser(source);
            var correct = new List<string>();
            var invalid = new List<string>();
            var parsed = new List<Sentence>();
            parser.CorrectSentence += (sender, e) => correct.Add(e);
            parser.InvalidSentence += (sender, e) => invalid.Add(e);
            parser.ParsedSentence += (sender, e) => parsed.Add(e);

            // The text up to the first CR LF is an earlier sentence's tail and is dropped; GGA is
            // cut at character 30 and must be joined with the next chunk.
            source.Send("M,,*47\r\n" + GGA.Substring(0, 30));
            // The second copy has a changed checksum, so it goes to InvalidSentence and raises no
            // ParsedSentence.
            source.Send(GGA.Substring(30) + GGA.Replace("*47", "*48"));

            Assert.Equal(new[] { GGA }, correct);
            Assert.Equal(GGA, Assert.Single(parsed).ToString());
            Assert.Equal(new[] { GGA.Replace("*47", "*48") }, invalid);
        }

        [Fact]
        public void ParserReportsOversizedBufferAsInvalid()
        {
            var source = new TestSource("test");
            // With BufferLimit 20, the 30-character first chunk is over the limit and is reported
            // as invalid; the rest of the sentence raises nothing more.
            var parser = new NmeaParser(source) { BufferLimit = 20 };
            var invalid = new List<string>();
            parser.InvalidSentence += (sender, e) => invalid.Add(e);

            source.Send(GGA.Substring(0, 30));
            source.Send(GGA.Substring(30));

            Assert.Equal(new[] { GGA.Substring(0, 30) }, invalid);
        }
        #endregion

        #region Rebuild a multi-part message
        [Fact]
        public void ParserRaisesGroupAfterLastPart()
        {
            var source = new TestSource("test");
            var parser = new NmeaParser(source);
            var groups = new List<EncapsulationGroup>();
            parser.ParsedSentence += (sender, e) => { if (e is EncapsulationGroup g) groups.Add(g); };

            // This second part follows no first part, so no group is raised.
            source.Send("\r\n" + VDM2);
            Assert.Empty(groups);

            source.Send(VDM1);
            Assert.Empty(groups);
            // Part 2 after part 1 with the same identifier completes the message; the group holds
            // both parts in order.
            source.Send(VDM2);
            var group = Assert.Single(groups);
            Assert.Equal(new[] { VDM1, VDM2 }, group.Children.Select(c => c.ToString()));
        }
        #endregion

        #region Report a silent source
        [Fact]
        public void ParserReportsTimeoutUntilDataFlowsAgain()
        {
            var source = new TestSource("test");
            // With no data sent, the first Timeout event must be true, within the 5000 ms wait.
            var parser = new NmeaParser(source) { TimeoutInterval = 1 };
            var timeouts = new BlockingCollection<bool>();
            parser.Timeout += (sender, e) => timeouts.Add(e);

            Assert.True(timeouts.TryTake(out bool silent, 5000));
            Assert.True(silent);

            // Sends GGA up to 25 times, waiting 200 ms for an event after each; flowing starts
            // true so that getting no event fails the assert, and only a false event passes.
            bool flowing = true;
            for (int i = 0; i < 25 && !timeouts.TryTake(out flowing, 200); i++)
                source.Send(GGA);
            Assert.False(flowing);
        }

        [Fact]
        public void DisposedParserStopsItsTimer()
        {
            // After Dispose and two collections the parser must be gone, so nothing left running
            // still holds it.
            WeakReference parser = DisposeNewParser(new TestSource("test"));
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();

            Assert.False(parser.IsAlive);
        }

        /// <summary>
        /// NoInlining keeps the parser's only strong reference in this frame, which has returned
        /// before the collection.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static WeakReference DisposeNewParser(SourceHandler source)
        {
            var parser = new NmeaParser(source);
            parser.Dispose();
            return new WeakReference(parser);
        }
        #endregion
    }

    /// <summary>
    /// A caller's own kind of source: raises Received with the text it is given.
    /// </summary>
    internal class TestSource : SourceHandler
    {
        /// <summary>
        /// The name becomes sender.Name in every event raised for this source.
        /// </summary>
        public TestSource(string name)
        {
            Name = name;
        }

        public void Send(string text)
        {
            OnReceived(Encoding.ASCII.GetBytes(text));
        }
    }
}
