/*
 * Small extension helpers: trimming a URI, comparing arrays and doubles, showing byte sizes,
 * testing collections for emptiness and starting a database transaction.
 */
using System.Globalization;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Storage;
using WebCrawler.Converters;

namespace WebCrawler.Extensions
{
    public static class CustomExtensions
    {
        /// <summary>
        /// Absolute address without the fragment, for example "https://site.com:8080/a?b=1".
        /// </summary>
        public static string GetCustomAbsolutePath(this Uri uri) => uri.GetLeftPart(UriPartial.Query);

        /// <summary>
        /// Compares element by element; a null array becomes an empty span, so null and an empty
        /// array are equal.
        /// </summary>
        public static bool ArrayEqual(this int[] first, int[] second) => first.AsSpan().SequenceEqual(second);

        /// <summary>
        /// Absolute tolerance of 1e-6: 0.1 + 0.2 equals 0.3 here, and so do 0.0000005 and 0.
        /// </summary>
        public static bool CustomEquals(this double first, double second) => Math.Abs(first - second) < 0.000001;

        /// <summary>
        /// Reuses FileSizeConverter with the current culture and casts its result to string.
        /// </summary>
        public static string FileSizeFriendlyViewer(this long? size) =>
            (string)new FileSizeConverter().Convert(size, typeof(string), null, CultureInfo.CurrentCulture);

        /// <summary>
        /// Null counts as empty, so callers need no separate null check.
        /// </summary>
        public static bool IsNullOrEmpty<T>(this ICollection<T> collection) => collection == null || collection.Count == 0;

        public static Task<IDbContextTransaction> CustomBeginTransactionAsync(this DatabaseFacade database) => database.BeginTransactionAsync();
    }
}
