/*
 * Control whose XAML binds to its own properties; the element in Templtate is put into the content
 * panel on the first button click.
 */
using System.Windows;
using System.Windows.Controls;

namespace WebCrawler.UserControls;

public partial class Clue : UserControl
{
    public Clue()
    {
        InitializeComponent();

        // DataContext goes on the inner root, so inner bindings see these properties while the
        // control itself keeps the DataContext inherited from outside.
        LayoutRoot.DataContext = this;
    }

    public static readonly DependencyProperty TitleProperty =
        DependencyProperty.Register("Title", typeof(string), typeof(Clue),
            new FrameworkPropertyMetadata(null,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                TitlePropertyChanged));

    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    private static void TitlePropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
    {
        if (source is Clue c)
        {
            c.Title = (string)e.NewValue;
        }
    }

    public string Body { get; set; }
    
    public UIElement Templtate { get; set; }

    private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
    {
        // An element can have only one parent, so it is added once and later clicks leave the
        // panel as it is.
        if (StackPanelContent.Children.Count == 0)
        {
            if (Templtate != null)
            {
                StackPanelContent.Children.Add(Templtate);
            }
        }
    }
}
