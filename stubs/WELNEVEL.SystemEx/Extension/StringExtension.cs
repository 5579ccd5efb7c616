// Stands in for the author's general library WELNEVEL.SystemEx: only the members GnssTool.NMEA calls.
using System.Text;

namespace WELNEVEL.SystemEx.Extension.StringExtensions
{
    public static class StringExtension
    {
        /// <summary>
        /// Gets the ASCII bytes of the text.
        /// </summary>
        public static byte[] GetBytes(this string text)
        {
            return Encoding.ASCII.GetBytes(text);
        }

        /// <summary>
        /// Parses the text as an integer, or gives fallback when it is no number.
        /// </summary>
        public static int ParseInt(this string text, int fallback = 0)
        {
            int value;
            return int.TryParse(text, out value) ? value : fallback;
        }
    }
}
