/*
 * Search box control that exposes its text, placeholder, and execute and clear commands as
 * dependency properties for binding by the host view.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WebCrawler.UserControls;

public partial class SearchField : UserControl
{
    public SearchField() => InitializeComponent();

    public ICommand CommandExecute
    {
        get => (ICommand)GetValue(ExecuteProperty);
        set => SetValue(ExecuteProperty, value);
    }

    public ICommand CommandClear
    {
        get => (ICommand)GetValue(ClearProperty);
        set => SetValue(ClearProperty, value);
    }

    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    public string Placeholder
    {
        get => (string)GetValue(PlaceholderProperty);
        set => SetValue(PlaceholderProperty, value);
    }

    /// <summary>
    /// The field names differ from the properties, but registration uses nameof on the public
    /// property, and that registered name is what XAML and bindings refer to.
    /// </summary>
    private static readonly DependencyProperty ExecuteProperty = DependencyProperty.Register(
        nameof(CommandExecute), typeof(ICommand), typeof(SearchField), new PropertyMetadata(default));

    private static readonly DependencyProperty ClearProperty = DependencyProperty.Register(
        nameof(CommandClear), typeof(ICommand), typeof(SearchField), new PropertyMetadata(default));

    /// <summary>
    /// Text and Placeholder start as empty strings; both commands start as null.
    /// </summary>
    private static readonly DependencyProperty TextProperty = DependencyProperty.Register(
        nameof(Text), typeof(string), typeof(SearchField), new PropertyMetadata(string.Empty));

    private static readonly DependencyProperty PlaceholderProperty = DependencyProperty.Register(
        nameof(Placeholder), typeof(string), typeof(SearchField), new PropertyMetadata(string.Empty));
}
