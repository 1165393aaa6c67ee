using System.Windows.Controls;

namespace WebCrawler.Dialogs;

/// <summary>
/// Логика взаимодействия для LicenseDialog.xaml
/// </summary>
public partial class LicenseDialog : UserControl
{
    public LicenseDialog()
    {
        // Loads the XAML markup; named elements stay null until this runs.
        InitializeComponent();
    }
}
