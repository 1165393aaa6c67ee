using System.Windows.Controls;

namespace WebCrawler.Dialogs;

/// <summary>
/// Логика взаимодействия для SearchDialog.xaml
/// </summary>
public partial class SearchDialog : UserControl
{
    public SearchDialog()
    {
        // Loads the XAML markup; named elements stay null until this runs.
        InitializeComponent();
    }
}
