using System;
using System.Collections.Generic;
using System.IO.Ports;

namespace GnssTool.NMEA.Sources
{
    /// <summary>
    /// Finds the serial ports and baud rates that carry NMEA sentences.
    /// </summary>
    public class SerialPortDetector
    {
        #region Constants
        /// <summary>
        /// Lines read in one try before the port and baud rate are given up.
        /// </summary>
        const int MAX_LINES = 10;
        const string TERMINATION_DELIMITER = "\r\n";
        #endregion

        #region Events
        /// <summary>
        /// Raised after each try; a handler may set CancellationPending to stop the detection.
        /// </summary>
        public event EventHandler<SerialPortDetectorProgressEventArgs> Progress;
        #endregion

        #region Methods
        /// <summary>
        /// Tries the baud rates of each port in turn and returns a config for each port found,
        /// with the first baud rate at which it gave a valid sentence.
        /// </summary>
        public List<SerialPortConfig> Detect(string[] ports, int[] baudRates)
        {
            var detected = new List<SerialPortConfig>();
            for (int i = 0; i < ports.Length; i++)
            {
                for (int j = 0; j < baudRates.Length; j++)
                {
                    bool found = IsNmea(ports[i], baudRates[j]);
                    if (found)
                    {
                        detected.Add(new SerialPortConfig { Port = ports[i], BaudRate = baudRates[j] });
                    }
                    // The baud rates left untried on a port that was found count as done.
                    double progress = (i * baudRates.Length + (found ? baudRates.Length : j + 1)) / (double)(ports.Length * baudRates.Length);
                    var args = new SerialPortDetectorProgressEventArgs(progress, detected.ToArray());
                    Progress?.Invoke(this, args);
                    if (args.CancellationPending)
                    {
                        return detected;
                    }
                    if (found)
                    {
                        break;
                    }
                }
            }
            return detected;
        }

        private static bool IsNmea(string port, int baudRate)
        {
            try
            {
                using (var serialPort = new SerialPortWraper(port, baudRate))
                {
                    serialPort.Open();
                    for (int i = 0; i < MAX_LINES; i++)
                    {
                        string line = serialPort.ReadLine();
                        if (line == null)
                        {
                            return false;
                        }
                        try
                        {
                            Sentence.Create(line + TERMINATION_DELIMITER);
                            return true;
                        }
                        catch (NMEAException) { }
                    }
                }
            }
            catch (Exception)
            {
                // A port that can't be opened, or a read that times out, ends this try.
            }
            return false;
        }
        #endregion
    }

    /// <summary>
    /// Defaults to 4800 baud, no parity, 8 data bits and one stop bit. Port stays null until set.
    /// </summary>
    public class SerialPortConfig
    {
        public SerialPortConfig()
        {
            this.BaudRate = 4800;
            this.Parity = Parity.None;
            this.DataBits = 8;
            this.StopBits = StopBits.One;
        }

        /// <summary>
        /// Copies every setting from parent, which must not be null.
        /// </summary>
        public SerialPortConfig(SerialPortConfig parent)
        {
            this.Update(parent);
        }


        public virtual string Port { get; set; }

        public virtual int BaudRate { get; set; }

        public virtual Parity Parity { get; set; }

        public virtual StopBits StopBits { get; set; }

        public virtual int DataBits { get; set; }

        public override string ToString()
        {
            return string.Format("Port={0},Baudrate={1},Parity={2},StopBits={3},DataBits={4}", Port, BaudRate, Parity, StopBits, DataBits);
        }

        /// <summary>
        /// Assigns through the virtual properties, so overrides in derived configs see each value.
        /// </summary>
        public virtual void Update(SerialPortConfig parent)
        {
            this.Port = parent.Port;
            this.BaudRate = parent.BaudRate;
            this.Parity = parent.Parity;
            this.DataBits = parent.DataBits;
            this.StopBits = parent.StopBits;
        }
    }

    public class SerialPortDetectorProgressEventArgs : EventArgs
    {
        public SerialPortDetectorProgressEventArgs(double progress, IEnumerable<SerialPortConfig> detected)
        {
            this.Progress = progress;
            this.Detected = detected;
        }

        public double Progress { get; private set; }

        public IEnumerable<SerialPortConfig> Detected { get; private set; }

        /// <summary>
        /// The only writable member, so an event handler can signal cancellation back to the code
        /// that raised the event.
        /// </summary>
        public bool CancellationPending { get; set; }
    }
}
