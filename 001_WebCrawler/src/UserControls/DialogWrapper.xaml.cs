/*
 * Frame for dialog content whose title, hosted content, closing switch and close command are
 * bindable dependency properties for its markup and the host view.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WebCrawler.UserControls;

public partial class DialogWrapper : UserControl
{
    public DialogWrapper() => InitializeComponent();

    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }
    
    /// <summary>
    /// This Content is a separate property registered on DialogWrapper; the C# property hides the
    /// one inherited from UserControl, so code holding a UserControl reference reaches the
    /// inherited one instead.
    /// </summary>
    public object Content
    {
        get => GetValue(ContentProperty);
        set => SetValue(ContentProperty, value);
    }
    
    public bool IsDisableClosing
    {
        get => (bool)GetValue(IsDisableClosingProperty);
        set => SetValue(IsDisableClosingProperty, value);
    }
    
    public ICommand CommandClose
    {
        get => (ICommand)GetValue(CommandCloseProperty);
        set => SetValue(CommandCloseProperty, value);
    }

    private static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
        nameof(Title), typeof(string), typeof(DialogWrapper), new PropertyMetadata(string.Empty));
    
    private static readonly DependencyProperty ContentProperty = DependencyProperty.Register(
        nameof(Content), typeof(object), typeof(DialogWrapper), new PropertyMetadata(default));
    
    /// <summary>
    /// Defaults to true, unlike the other properties here, which start empty or null.
    /// </summary>
    private static readonly DependencyProperty IsDisableClosingProperty = DependencyProperty.Register(
        nameof(IsDisableClosing), typeof(bool), typeof(DialogWrapper), new PropertyMetadata(true));
    
    /// <summary>
    /// CommandClose has no default and stays null until it is bound.
    /// </summary>
    private static readonly DependencyProperty CommandCloseProperty = DependencyProperty.Register(
        nameof(CommandClose), typeof(ICommand), typeof(DialogWrapper), new PropertyMetadata(default));
}
