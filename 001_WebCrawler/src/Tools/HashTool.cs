using System.Text;

namespace WebCrawler.Tools
{
	public class HashTool
	{
		/// <summary>
		/// Case-insensitive polynomial hash over UTF-8 bytes. Overflow wraps because C# is
		/// unchecked by default. Null input throws. Example: "AB" becomes "ab", 17*31+97=624, then
		/// 624*31+98=19442.
		/// </summary>
		public int GetHashCode(string input)
		{
			// используем UTF8 и приводим к lowercase, чтобы избежать '1294654B' vs '1294654b'
			byte[] bytes = Encoding.UTF8.GetBytes(input.ToLowerInvariant());
			const int p = 31;
			int hash = 17;
			foreach (byte b in bytes)
				hash = hash * p + b;
			return hash;
		}
	}
}
