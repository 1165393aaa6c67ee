using System.Windows.Controls;

namespace WebCrawler.Dialogs;

/// <summary>
/// Логика взаимодействия для IndexingDialog.xaml
/// </summary>
public partial class IndexingDialog : UserControl
{
    public IndexingDialog()
    {
        // Loads the XAML markup; named elements stay null until this runs.
        InitializeComponent();
    }
}
