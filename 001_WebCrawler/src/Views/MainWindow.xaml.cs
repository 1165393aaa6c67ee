/*
 * Handles mouse events from the main window's grids and news list and passes the chosen item to
 * the MainWindowViewModel held in DataContext. A double-click on a page row sends it to
 * PageInfoWorker, and a click on a news entry opens its DisplayUrl in a browser.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WebCrawler.Models;
using WebCrawler.Models.MainWindow;
using WebCrawler.Models.Project;
using WebCrawler.ViewModels;

namespace WebCrawler.Views;

/// <summary>
///     Логика взаимодействия для MainWindow.xaml
/// </summary>
public partial class MainWindow : Window
{
    #region Constructor

    public MainWindow() { InitializeComponent(); }

    #endregion

    private void PageInfo_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        // Row types are tried in this order; the first match calls PageInfoWorker and returns, so
        // later checks are skipped.
        if (sender is DataGrid {CurrentItem: PageRedirectModel pageRedirectModel})
        {
            if (DataContext is MainWindowViewModel viewModel)
                viewModel.PageInfoWorker(page: pageRedirectModel);
            return;
        }
        if (sender is DataGrid {CurrentItem: PageBaseModel pageBaseModel})
        {
            if (DataContext is MainWindowViewModel viewModel)
                viewModel.PageInfoWorker(page: pageBaseModel);
            return;
        }
        if (sender is DataGrid {CurrentItem: ProjectPageModel projectPageModel})
            if (DataContext is MainWindowViewModel viewModel)
                viewModel.PageInfoWorker(page: projectPageModel);
    }

    private async void NewsList_OnMouseUp(object sender, MouseButtonEventArgs e)
    {
        // Проверяем, что отправитель - это ListView
        if (sender is ListView listView && listView.SelectedItem is NewsItemModel item)
        {
            // Uri's constructor throws if DisplayUrl is not an absolute URI.
            if (DataContext is MainWindowViewModel viewModel)
                // Вызываем асинхронный метод ViewModel
                await viewModel.OpenUrlInBrowser(new Uri(item.DisplayUrl));
        }
    }
}
