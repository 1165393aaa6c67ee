using System.Windows.Controls;

namespace WebCrawler.Dialogs;

/// <summary>
/// Логика взаимодействия для AddProjectDialog.xaml
/// </summary>
public partial class AddProjectDialog : UserControl
{
    public AddProjectDialog()
    {
        // Loads the XAML markup; named elements stay null until this runs.
        InitializeComponent();
    }
}
