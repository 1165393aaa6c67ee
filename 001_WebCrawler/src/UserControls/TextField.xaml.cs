/*
 * Labelled text input control with a bindable label, text, placeholder, border width, size variant
 * and execute command; all of its state lives in dependency properties.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WebCrawler.UserControls;

/// <summary>
/// Interaction logic for TextField.xaml
/// </summary>
public partial class TextField : UserControl
{
    public TextField() => InitializeComponent();

    /// <summary>
    /// Size variants chosen through the Size property, which defaults to Small.
    /// </summary>
    public enum SizeEnum { Small, Medium }
    
    public string Label
    {
        get => (string)GetValue(LabelProperty);
        set => SetValue(LabelProperty, value);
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
    /// Declared as int, this hides the Thickness-typed BorderThickness inherited from Control, so
    /// code using a TextField reference gets a plain number while a Control reference still reaches
    /// the inherited Thickness property.
    /// </summary>
    public int BorderThickness
    {
        get => (int)GetValue(BorderThicknessProperty);
        set => SetValue(BorderThicknessProperty, value);
    }
    
    public SizeEnum Size
    {
        get => (SizeEnum)GetValue(SizeProperty);
        set => SetValue(SizeProperty, value);
    }
    
    public ICommand CommandExecute
    {
        get => (ICommand)GetValue(ExecuteProperty);
        set => SetValue(ExecuteProperty, value);
    }
    
    private static readonly DependencyProperty LabelProperty = DependencyProperty.Register(
        nameof(Label), typeof(string), typeof(TextField), new PropertyMetadata(string.Empty));
    
    private static readonly DependencyProperty TextProperty = DependencyProperty.Register(
        nameof(Text), typeof(string), typeof(TextField), new PropertyMetadata(string.Empty));

    private static readonly DependencyProperty PlaceholderProperty = DependencyProperty.Register(
        nameof(Placeholder), typeof(string), typeof(TextField), new PropertyMetadata(string.Empty));
    
    /// <summary>
    /// Registered under the same name on TextField with a default of 0, separate from the inherited
    /// Control property.
    /// </summary>
    private static readonly DependencyProperty BorderThicknessProperty = DependencyProperty.Register(
        nameof(BorderThickness), typeof(int), typeof(TextField), new PropertyMetadata(0));
    
    private static readonly DependencyProperty SizeProperty = DependencyProperty.Register(
        nameof(Size), typeof(SizeEnum), typeof(TextField), new PropertyMetadata(SizeEnum.Small));
    
    /// <summary>
    /// ExecuteProperty backs CommandExecute; the registered name, not the field name, is what
    /// bindings use, and the default is null.
    /// </summary>
    private static readonly DependencyProperty ExecuteProperty = DependencyProperty.Register(
        nameof(CommandExecute), typeof(ICommand), typeof(TextField), new PropertyMetadata(default));
}
