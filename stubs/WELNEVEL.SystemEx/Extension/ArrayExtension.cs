// Stands in for the author's general library WELNEVEL.SystemEx: only the members GnssTool.NMEA calls.
using System;
using System.Text;

namespace WELNEVEL.SystemEx.Extension.ArrayExtensions
{
    public static class ArrayExtension
    {
        /// <summary>
        /// Calls action on each item of the array in order.
        /// </summary>
        public static void ForEach<T>(this T[] array, Action<T> action)
        {
            Array.ForEach(array, action);
        }

        /// <summary>
        /// Reads the bytes as ASCII text.
        /// </summary>
        public static string GetString(this byte[] bytes)
        {
            return Encoding.ASCII.GetString(bytes);
        }
    }
}
