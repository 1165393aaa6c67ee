/*
 * Code-behind for a window that only loads its XAML-defined content.
 */
using System.Windows;

namespace WebCrawler.Views;

public partial class GeneratorLLMSWindow : Window
{
    public GeneratorLLMSWindow() { InitializeComponent(); }
}
