/*
 * Finds which of the ports named on the command line carry NMEA, trying four baud rates, and opens
 * a SerialPortSource for each port found. All sources feed one NmeaCaster, whose handlers print
 * each parsed sentence, invalid text and timeout with the name of the source it came from. The
 * program reads until Enter is pressed, then closes every source while the caster is still alive.
 */
using System;
using System.Collections.Generic;
using GnssTool.NMEA;
using GnssTool.NMEA.Sentences;
using GnssTool.NMEA.Sources;

namespace NmeaMonitor
{
    /// <summary>
    /// Detects NMEA on the serial ports given, then prints what they send until Enter is pressed.
    /// Usage: dotnet run --project examples/NmeaMonitor -- PORT...
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            var detector = new SerialPortDetector();
            detector.Progress += (sender, e) => Console.WriteLine("Detecting: {0:P0}", e.Progress);
            // Each config returned names a port and the baud rate at which NMEA was heard there.
            List<SerialPortConfig> configs = detector.Detect(args, new[] { 4800, 9600, 38400, 115200 });

            var sources = new List<SerialPortSource>();
            using (var caster = new NmeaCaster())
            {
                // A multi-part message arrives as one EncapsulationGroup, so it is printed by its
                // part count rather than as text.
                caster.ParsedSentence += (sender, e) => Console.WriteLine("{0} {1} {2} {3}", sender.Name, e.SentenceType, e.Address,
                    e is EncapsulationGroup g ? "group of " + g.Children.Length + " parts" : e.ToString().TrimEnd());
                caster.InvalidSentence += (sender, e) => Console.WriteLine("{0} invalid {1}", sender.Name, e.TrimEnd());
                caster.Timeout += (sender, e) => Console.WriteLine("{0} timeout {1}", sender.Name, e);

                foreach (SerialPortConfig config in configs)
                {
                    Console.WriteLine("Found {0}", config);
                    var source = new SerialPortSource(config);
                    // The source joins the caster before Open starts its reading thread, so every
                    // line is raised into a subscribed caster.
                    caster.AddSource(source);
                    source.Open();
                    sources.Add(source);
                }

                Console.WriteLine("Press Enter to close.");
                Console.ReadLine();
                // Close joins each reading thread, so no event can reach the caster after the
                // using block disposes it.
                sources.ForEach(s => s.Close());
            }
        }
    }
}
