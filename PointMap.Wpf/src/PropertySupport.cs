using System;
using System.Linq.Expressions;
using System.Reflection;

namespace PointMap.Wpf
{
    /// <summary>
    /// Property names taken from lambdas, for raising PropertyChanged without string literals.
    /// </summary>
    public static class PropertySupport
    {
        /// <summary>
        /// Returns the name of the property the lambda reads: () => RemainingTime gives
        /// "RemainingTime".
        /// </summary>
        public static string ExtractPropertyName<T>(Expression<Func<T>> propertyExpression)
        {
            if (propertyExpression.Body is not MemberExpression { Member: PropertyInfo property })
                throw new ArgumentException("The expression must read a property, as in () => Name.", nameof(propertyExpression));

            return property.Name;
        }
    }
}
