/*
 * Code-behind for the main window, which only loads its XAML markup.
 */
using System.Windows;

using Updater.ViewModels;

namespace Updater.Views;

public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
    }
}
