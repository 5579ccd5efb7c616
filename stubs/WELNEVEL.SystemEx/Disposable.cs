// Stands in for the author's general library WELNEVEL.SystemEx: only the members GnssTool.NMEA calls.
using System;

namespace WELNEVEL.SystemEx
{
    /// <summary>
    /// Base of disposable classes: Dispose calls the overridable Dispose(bool).
    /// </summary>
    public abstract class Disposable : IDisposable
    {
        /// <summary>
        /// Releases the resources of this instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the resources of this instance; disposing is true when called from Dispose.
        /// </summary>
        protected virtual void Dispose(bool disposing) { }
    }
}
