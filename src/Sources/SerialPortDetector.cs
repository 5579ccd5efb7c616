using System;
using System.Collections.Generic;
using System.IO.Ports;

namespace GnssTool.NMEA.Sources
{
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
