/*
 * Link control whose text, URL and two brushes are bindable dependency properties; clicking it
 * opens Url through the Windows shell.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace WebCrawler.UserControls;

public partial class CustomHyperlink : UserControl
{
    public CustomHyperlink() => InitializeComponent();

    public string Url
    {
        get => (string)GetValue(UrlProperty);
        set => SetValue(UrlProperty, value);
    }

    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }
    
    public Brush Color
    {
        get => (Brush)GetValue(ColorProperty);
        set => SetValue(ColorProperty, value);
    }
    
    public Brush ColorHover
    {
        get => (Brush)GetValue(ColorHoverProperty);
        set => SetValue(ColorHoverProperty, value);
    }

    private static readonly DependencyProperty UrlProperty = DependencyProperty.Register(
        nameof(Url), typeof(string), typeof(CustomHyperlink), new PropertyMetadata(string.Empty));

    private static readonly DependencyProperty TextProperty = DependencyProperty.Register(
        nameof(Text), typeof(string), typeof(CustomHyperlink), new PropertyMetadata(string.Empty));
    
    /// <summary>
    /// Both brushes default to the same opaque colour, so the two look alike unless ColorHover is
    /// set; each default brush instance is shared by every control that uses it.
    /// </summary>
    private static readonly DependencyProperty ColorProperty = DependencyProperty.Register(
        nameof(Color), typeof(Brush), typeof(CustomHyperlink), new PropertyMetadata(new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 30, 181, 200))));
    
    private static readonly DependencyProperty ColorHoverProperty = DependencyProperty.Register(
        nameof(ColorHover), typeof(Brush), typeof(CustomHyperlink), new PropertyMetadata(new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 30, 181, 200))));

    /// <summary>
    /// UseShellExecute is needed because a URL is not an executable; the shell opens it with the
    /// default handler, such as a browser. Url defaults to an empty string.
    /// </summary>
    private void Hyperlink_OnClick(object sender, RoutedEventArgs e) => Process.Start(new ProcessStartInfo(Url)
    {
        UseShellExecute = true
    });
}
