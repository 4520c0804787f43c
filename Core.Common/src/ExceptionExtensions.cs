using System;
using System.Collections.Generic;

namespace Core.Common
{
    public static class ExceptionExtensions
    {
        /// <summary>
        /// The exception and its inner exceptions as one line: "Type: message -> Type: message".
        /// </summary>
        public static string GetString(this Exception exception)
        {
            var parts = new List<string>();
            for (var current = exception; current != null; current = current.InnerException)
                parts.Add($"{current.GetType().Name}: {current.Message}");
            return string.Join(" -> ", parts);
        }
    }
}
