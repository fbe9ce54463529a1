using System.Text.RegularExpressions;

namespace GaldaLor.DataProtection.Common.Utils.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// Turns a path pattern, in which "*" stands for any run of characters, into an anchored regex.
        /// </summary>
        public static string ToRegex(this string pattern)
        {
            return "^" + Regex.Escape(pattern).Replace(@"\*", ".*") + "$";
        }
    }
}
