/*
 * Tests SerialPortSource and SerialPortDetector against a real pseudo-terminal pair made by socat,
 * which must be on the path. A background task keeps writing GGA to one end while the code under
 * test reads the other, and disposing the pair kills socat.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using GnssTool.NMEA.Sources;
using Xunit;

namespace GnssTool.NMEA.Tests
{
    public class SerialPortTests
    {
        const string GGA = "$GPGGA,123519,4807.038,N,01131.000,E,1,08,0.9,545.4,M,46.9,M,,*47\r\n";

        #region Read NMEA from a serial port
        [Fact]
        public void SerialPortSourceDeliversSentencesUntilClosed()
        {
            using (var pair = new PseudoTerminalPair())
            {
                // Only Port is set; the other serial settings keep the config's defaults.
                var source = new SerialPortSource(new SerialPortConfig { Port = pair.Port });
                var parser = new NmeaParser(source);
                var parsed = new ConcurrentQueue<Sentence>();
                parser.ParsedSentence += (sender, e) => { Assert.Same(source, sender); parsed.Enqueue(e); };
                // Feeding before Open means data is already flowing when the reading thread
                // starts.
                pair.Feed(GGA);
                source.Open();
                // The parser drops the text before its first CR LF, which here is the first line
                // read, so waiting for two sentences makes sure whole ones get through.
                Assert.True(SpinWait.SpinUntil(() => parsed.Count >= 2, 5000));
                // Close joins the reading thread, so although Feed keeps writing, the count must
                // not grow during the 500 ms after it.
                source.Close();

                int count = parsed.Count;
                Thread.Sleep(500);
                Assert.Equal(count, parsed.Count);
                Assert.All(parsed, s => Assert.Equal(GGA, s.ToString()));
            }
        }
        #endregion

        #region Detect which serial ports carry NMEA
        [Fact]
        public void DetectorFindsPortThatCarriesNmea()
        {
            using (var pair = new PseudoTerminalPair())
            {
                pair.Feed(GGA);
                var progress = new List<double>();
                var detector = new SerialPortDetector();
                detector.Progress += (sender, e) => progress.Add(e.Progress);

                // Exactly one config comes back, at 4800, the first rate tried, and Progress is
                // reported once, as 1.0.
                var config = Assert.Single(detector.Detect(new[] { pair.Port }, new[] { 4800, 9600 }));
                Assert.Equal(pair.Port, config.Port);
                Assert.Equal(4800, config.BaudRate);
                Assert.Equal(new[] { 1.0 }, progress);
            }
        }

        [Fact]
        public void DetectorPassesOverSilentPortAndStopsWhenCancelled()
        {
            using (var pair = new PseudoTerminalPair())
            {
                var detector = new SerialPortDetector();
                // No Feed here, so the silent port gives no config.
                Assert.Empty(detector.Detect(new[] { pair.Port }, new[] { 4800 }));

                var progress = new List<double>();
                detector.Progress += (sender, e) => { progress.Add(e.Progress); e.CancellationPending = true; };
                // Two ports by two rates make four tries; the first, on the missing port, reports
                // 0.25, and setting CancellationPending then stops Detect with nothing found.
                Assert.Empty(detector.Detect(new[] { pair.Port + "-missing", pair.Port }, new[] { 4800, 9600 }));
                Assert.Equal(new[] { 0.25 }, progress);
            }
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Two pseudo-terminals joined by socat: Port is read by the code under test, and what is
        /// written to the other end arrives there.
        /// </summary>
        private sealed class PseudoTerminalPair : IDisposable
        {
            private readonly Process _socat;
            private readonly string _other;

            public string Port { get; }

            public PseudoTerminalPair()
            {
                // A fresh GUID in the temp path keeps the links of tests running at once apart.
                string name = Path.Combine(Path.GetTempPath(), "nmea-" + Guid.NewGuid().ToString("N"));
                Port = name + "-a";
                _other = name + "-b";
                // Raw mode without echo passes written bytes through unchanged and sends nothing
                // back.
                _socat = Process.Start("socat", $"pty,raw,echo=0,link={Port} pty,raw,echo=0,link={_other}");
                // Waits up to 50 times 100 ms, about 5 s, for both links to appear.
                for (int i = 0; i < 50 && !(File.Exists(Port) && File.Exists(_other)); i++)
                    Thread.Sleep(100);
            }

            /// <summary>
            /// Writes text to the other end every 100 ms until disposed.
            /// </summary>
            public void Feed(string text)
            {
                byte[] bytes = Encoding.ASCII.GetBytes(text);
                Task.Run(() =>
                {
                    // A buffer size of 1 sends each Write to the pseudo-terminal at once.
                    using (var stream = new FileStream(_other, FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1))
                    {
                        // The loop ends once Dispose has killed socat.
                        while (!_socat.HasExited)
                        {
                            stream.Write(bytes, 0, bytes.Length);
                            Thread.Sleep(100);
                        }
                    }
                });
            }

            public void Dispose()
            {
                // Killing socat removes both pseudo-terminals, which ends Feed's loop and the
                // reads on Port.
                _socat.Kill();
                _socat.WaitForExit();
            }
        }
        #endregion
    }
}
