using iPrint.Common.Logging;
using System;
using System.Runtime.Serialization.Json;

namespace iPrint.Common.Utils
{
    public class JSonHelper
    {
        /// <summary>
        /// Escapes any special character in a string.
        /// Replaces Braces.
        /// "{" with "{{"
        /// "}" with "}}"
        /// For logging purposes.
        /// </summary>
        /// <param name="jsonStr">JSON String</param>
        /// <returns>String with braces {(braces) escaped</returns>
        public static string Format(string jsonStr)
        {
            // Doubling braces stops Logger's String.Format from reading them as placeholders.
            // {"a":1} becomes {{"a":1}}, which logs as the original. Null input throws.
            jsonStr = jsonStr.Replace("{", "{{");
            jsonStr = jsonStr.Replace("}", "}}");

            return jsonStr;
        }
    }
}
