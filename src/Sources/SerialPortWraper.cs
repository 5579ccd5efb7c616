using System;
using System.IO;
using System.IO.Ports;
using System.Text;

namespace GnssTool.NMEA.Sources
{
    /// <summary>
    /// Wraps SerialPort implementation to configure it to use in NMEA streams.
    /// </summary>
    internal class SerialPortWraper : SerialPort
    {
        /// <summary>
        /// The same 128-byte size serves the port buffers and the line reader.
        /// </summary>
        internal const int IdealNmeaBufferSize = 128;

        private StreamReader _reader;


        /// <summary>
        /// Initializes new instance of the <see cref="SerialPortWraper"/> class.
        /// </summary>
        public SerialPortWraper() { }

        /// <summary>
        /// Initializes new instance of the <see cref="SerialPortWraper"/> class.
        /// </summary>
        public SerialPortWraper(string portName, int baudRate)
            : this(portName, baudRate, Parity.None, 8, StopBits.One)
        { }

        /// <summary>
        /// Initializes new instance of the <see cref="SerialPortWraper"/> class.
        /// </summary>
        public SerialPortWraper(string portName, int baudRate, Parity parity, int dataBits, StopBits stopBits)
            : base(portName, baudRate, parity, dataBits, stopBits)
        {
            // A read or write that makes no progress for 3 seconds throws TimeoutException.
            ReadTimeout = (int)TimeSpan.FromSeconds(3).TotalMilliseconds;
            WriteTimeout = (int)TimeSpan.FromSeconds(3).TotalMilliseconds;

            NewLine = "\r\n";
            WriteBufferSize = IdealNmeaBufferSize;
            ReadBufferSize = IdealNmeaBufferSize;
            // At 65535 waiting bytes, DataReceived fires rarely. Lines are pulled through ReadLine
            // instead.
            ReceivedBytesThreshold = ushort.MaxValue;

            Encoding = Encoding.ASCII;
        }


        /// <summary>
        /// Hides SerialPort.Open rather than overriding it. A call through a SerialPort reference
        /// skips the finalizer suppression.
        /// </summary>
        public void Open()
        {
            base.Open();
            _reader = null;
            // The stream's finalizer will not run. Dispose closes the stream explicitly instead.
            GC.SuppressFinalize(BaseStream);
        }

        /// <summary>
        /// The reader is created once per opening and kept, so bytes it has buffered carry over to
        /// the next line. Once this is used, read only through it.
        /// </summary>
        public string ReadLine()
        {
            if (_reader == null)
                _reader = new StreamReader(BaseStream, Encoding.ASCII, detectEncodingFromByteOrderMarks: false, bufferSize: IdealNmeaBufferSize);

            return _reader.ReadLine();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    // Close errors are swallowed so that base disposal still runs.
                    if (IsOpen)
                        BaseStream.Close();
                }
                catch { }
            }

            base.Dispose(disposing);
        }
    }
}
