using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using GnssTool.NMEA.Sources;
using Xunit;

namespace GnssTool.NMEA.Tests
{
    public class SerialPortTests
    {
        const string GGA = "$GPGGA,123519,4807.038,N,01131.000,E,1,08,0.9,545.4,M,46.9,M,,*47\r\n";

        #region Job 7: read NMEA from a serial port
        [Fact]
        public void SerialPortSourceDeliversSentencesUntilClosed()
        {
            using (var pair = new PseudoTerminalPair())
            {
                var source = new SerialPortSource(new SerialPortConfig { Port = pair.Port });
                var parser = new NmeaParser(source);
                var parsed = new ConcurrentQueue<Sentence>();
                parser.ParsedSentence += (sender, e) => { Assert.Same(source, sender); parsed.Enqueue(e); };
                source.Open();
                pair.WriteUntil(GGA, () => parsed.Count >= 2);
                source.Close();

                int count = parsed.Count;
                pair.Write(GGA);
                Thread.Sleep(500);
                Assert.InRange(count, 2, 100);
                Assert.Equal(count, parsed.Count);
                Assert.All(parsed, s => Assert.Equal(GGA, s.ToString()));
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
                string name = Path.Combine(Path.GetTempPath(), "nmea-" + Guid.NewGuid().ToString("N"));
                Port = name + "-a";
                _other = name + "-b";
                _socat = Process.Start("socat", $"pty,raw,echo=0,link={Port} pty,raw,echo=0,link={_other}");
                for (int i = 0; i < 50 && !(File.Exists(Port) && File.Exists(_other)); i++)
                    Thread.Sleep(100);
            }

            public void Write(string text)
            {
                using (var stream = new FileStream(_other, FileMode.Open, FileAccess.Write))
                {
                    byte[] bytes = Encoding.ASCII.GetBytes(text);
                    stream.Write(bytes, 0, bytes.Length);
                }
            }

            public void WriteUntil(string text, Func<bool> done)
            {
                for (int i = 0; i < 50 && !done(); i++)
                {
                    Write(text);
                    Thread.Sleep(100);
                }
            }

            public void Dispose()
            {
                _socat.Kill();
                _socat.WaitForExit();
            }
        }
        #endregion
    }
}
