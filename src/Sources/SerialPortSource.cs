using System;
using System.Text;
using System.Threading;

namespace GnssTool.NMEA.Sources
{
    /// <summary>
    /// Reads NMEA sentences from a serial port and raises each line, with its CR LF, through
    /// Received.
    /// </summary>
    public class SerialPortSource : SourceHandler
    {
        #region Constants
        const string TERMINATION_DELIMITER = "\r\n";
        #endregion

        #region Fields
        private SerialPortConfig _config;
        private SerialPortWraper _port;
        private Thread _reader;
        #endregion

        #region Constructors
        public SerialPortSource(SerialPortConfig config)
        {
            _config = config;
            Name = config.Port;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Opens the port and starts reading lines on a background thread.
        /// </summary>
        public void Open()
        {
            _port = new SerialPortWraper(_config.Port, _config.BaudRate, _config.Parity, _config.DataBits, _config.StopBits);
            _port.Open();
            _reader = new Thread(ReadLines) { IsBackground = true, Name = Name };
            _reader.Start(_port);
        }

        /// <summary>
        /// Closes the port and waits for the reading thread to end.
        /// </summary>
        public void Close()
        {
            _port.Close();
            _reader.Join();
        }

        private void ReadLines(object port)
        {
            try
            {
                while (true)
                {
                    string line;
                    try
                    {
                        line = ((SerialPortWraper)port).ReadLine();
                    }
                    catch (TimeoutException)
                    {
                        // Silence is reported by the parser's own timer, so reading just goes on.
                        continue;
                    }
                    if (line == null)
                    {
                        break;
                    }
                    OnReceived(Encoding.ASCII.GetBytes(line + TERMINATION_DELIMITER));
                }
            }
            catch (Exception)
            {
                // A closed port or any other failure ends the reading.
            }
        }
        #endregion
    }
}
