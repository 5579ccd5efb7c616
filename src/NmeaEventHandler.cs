namespace GnssTool.NMEA
{
    /// <summary>
    /// Handles an event raised for a source, with that source as sender.
    /// </summary>
    public delegate void NmeaEventHandler<T>(SourceHandler sender, T e);
}
