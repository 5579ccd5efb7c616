/*
 * Shows that one NmeaCaster raises each source's sentences with that source as sender, and that a
 * removed source is no longer heard.
 */
using System.Collections.Generic;
using Xunit;

namespace GnssTool.NMEA.Tests
{
    public class NmeaCasterTests
    {
        #region Fan several sources into one set of events
        [Fact]
        public void CasterRaisesEachSourcesSentencesWithThatSource()
        {
            var gps = new TestSource("gps");
            var ais = new TestSource("ais");
            using (var caster = new NmeaCaster(new SourceHandler[] { gps, ais }))
            {
                var received = new List<(SourceHandler, string)>();
                caster.ParsedSentence += (sender, e) => received.Add((sender, e.Address));
                // Checksums are off because the test sentences carry no "*" field.
                caster.IsChecksumEnabled = false;
                caster.TimeoutInterval = 5;
                // Setting TimeoutInterval on the caster sets it on each of its parsers.
                Assert.All(caster.Parsers, p => Assert.Equal(5, p.TimeoutInterval));

                // The leading CR LF ends the first piece, which a parser drops, so the sentence
                // after it is read whole.
                gps.Send("\r\n$GPRMC,123519,A\r\n");
                ais.Send("\r\n$CCGPQ,GGA\r\n");
                caster.RemoveSource("gps");
                // Sent after RemoveSource, this sentence must not reach the handler.
                gps.Send("$GPRMC,123520,A\r\n");

                Assert.Equal(new[] { ((SourceHandler)gps, "GPRMC"), (ais, "CCGPQ") }, received);
                Assert.Same(ais, Assert.Single(caster.Sources));
            }
        }
        #endregion
    }
}
