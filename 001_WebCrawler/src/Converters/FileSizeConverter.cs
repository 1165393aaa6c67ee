/*
 * WPF converter that turns a long byte count into a size string in Б, КБ, МБ or ГБ; only one-way
 * conversion works.
 */
using System.Globalization;
using System.Windows.Data;

namespace WebCrawler.Converters;

/// <summary>
/// Converter для отображения размера
/// </summary>
public class FileSizeConverter : IValueConverter
{
    /// <inheritdoc/>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Null or any non-long value, such as an int, gives an empty string.
        if (value is not long size) return string.Empty;

        // Steps are powers of 1024, rounded to three decimals: 1536 gives 1.5 КБ.
        if (size < 1024 * 1024)
        {
            return size < 1024
                ? $"{size} Б"
                : $"{Math.Round(size / (double)1024, 3)} КБ";
        }

        // The decimal separator comes from the current thread culture, not the culture argument.
        return size < 1024 * 1024 * (double)1024
            ? $"{Math.Round(size / (1024 * (double)1024), 3)} МБ"
            : $"{Math.Round(size / (1024 * 1024 * (double)1024), 3)} ГБ";
    }

    /// <inheritdoc/>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException("Обратный конвертер не реализован");
    }
}
