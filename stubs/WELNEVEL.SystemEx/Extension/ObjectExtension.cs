// Stands in for the author's general library WELNEVEL.SystemEx: only the members GnssTool.NMEA calls.
using System;
using System.Linq.Expressions;

namespace WELNEVEL.SystemEx.Extension
{
    public static class ObjectExtension
    {
        /// <summary>
        /// Throws ArgumentNullException naming the member that the expression reads, e.g.
        /// source.ThrowIfNull(() => source).
        /// </summary>
        public static void ThrowIfNull<T>(this T value, Expression<Func<T>> member)
        {
            if (value == null)
            {
                throw new ArgumentNullException(((MemberExpression)member.Body).Member.Name);
            }
        }
    }
}
