namespace GnssTool.NMEA
{
    /// <summary>
    /// Base of NMEA sources: raises Received with each chunk of bytes that the source reads.
    /// </summary>
    public abstract class SourceHandler
    {
        #region Events
        public event NmeaEventHandler<byte[]> Received;
        #endregion

        #region Properties
        /// <summary>
        /// Gets the name of the source.
        /// </summary>
        public string Name { get; protected set; }
        #endregion

        #region Protected methods
        protected void OnReceived(byte[] data)
        {
            Received?.Invoke(this, data);
        }
        #endregion
    }
}
