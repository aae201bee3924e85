// Stand-in for the maker's shared library Daldevel.Utils: only the members this program calls,
// doing the real work (HTML encoding, string and collection helpers).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;

namespace Daldevel.Utils
{
    public static class HtmlUtils
    {
        public static string HtmlEncode(string text) => WebUtility.HtmlEncode(text);
    }

    public static class StringUtils
    {
        public static bool IsNullOrEmpty(string value) => string.IsNullOrEmpty(value);
    }

    public static class UtilsExtensions
    {
        public static byte[] ToBytes(this string value) => Encoding.UTF8.GetBytes(value);

        public static bool IsEmpty<T>(this IEnumerable<T> items) => !items.Any();

        public static bool IsNullOrEmpty<T>(this IEnumerable<T> items) => items == null || !items.Any();

        /// <summary>Guid.Empty when the text is not a Guid.</summary>
        public static Guid ToGuid(this string value) => Guid.TryParse(value, out var guid) ? guid : Guid.Empty;
    }
}
