/*
 * Code-behind for the sitemap generator window. It filters the MaxCountUrlInFile box to a whole
 * number from 1 to 50000 on each key release. While F5 or F6 is held, it copies a row's edited
 * ChangeFreq, Priority or IsActive value to that page's children through the view model's
 * PageChildrenRecursiveAction. LastSelectedItem holds the last values seen for a row, so the
 * window can tell when those values were edited.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WebCrawler.ViewModels;
using WebCrawler.Models;
using System.Text.RegularExpressions;
using WebCrawler.Extensions;

namespace WebCrawler.Views;

/// <summary>
/// Логика взаимодействия для SiteMapGeneratorWindow.xaml
/// </summary>
public partial class SiteMapGeneratorWindow
{
    private GeneratorSiteMapItemModel LastSelectedItem { get; set; } = new();

    public SiteMapGeneratorWindow()
    {
        InitializeComponent();
        this.MaxCountUrlInFile.KeyUp += (sender, args) =>
        {
            try
            {
                if (sender is TextBox tb)
                {
                    // Non-digits are stripped, so "-5" becomes "5" and "12a3" becomes "123". The
                    // result is then clamped: "0" becomes 1 and "70000" becomes 50000. Empty text,
                    // or digits too large for int, fail TryParse and are left as they are.
                    var onlyDigits = Regex.Replace(tb.Text, @"\D", string.Empty);
                    tb.Text = onlyDigits;

                    if (int.TryParse(tb.Text, out var number))
                    {
                        if (number < 1)
                            number = 1;
                        if (number > 50000)
                            number = 50000;

                        tb.Text = number.ToString();
                    }
                }
            }
            catch (Exception) { }
        };

        this.DataGridMain.SelectionChanged += delegate(object sender, SelectionChangedEventArgs args)
        {
            // Without F5 or F6 held, nothing is propagated and the snapshot is not updated either.
            if (!Keyboard.IsKeyDown(Key.F5) && !Keyboard.IsKeyDown(Key.F6))
                return;
            
            if (sender is DataGrid { CurrentItem: GeneratorSiteMapItemModel item })
            {
                if (DataContext is SiteMapGeneratorWindowViewModel vm)
                {
                    // A change is detected only when the same row, by Id, comes back with values
                    // that differ from the snapshot. Moving to a different row only records that
                    // row's values.
                    if (item.Id == this.LastSelectedItem.Id && item.ChangeFreq != this.LastSelectedItem.ChangeFreq)
                    {
                        vm.PageChildrenRecursiveAction(item, x => { x.ChangeFreq = item.ChangeFreq; });
                    }
                    
                    if (item.Id == this.LastSelectedItem.Id && !item.Priority.CustomEquals(this.LastSelectedItem.Priority))
                    {
                        vm.PageChildrenRecursiveAction(item, x => { x.Priority = item.Priority; });
                    }

                    // The snapshot is updated after propagation, so the next event compares
                    // against the current values.
                    this.LastSelectedItem.Id = item.Id;
                    this.LastSelectedItem.ChangeFreq = item.ChangeFreq;
                    this.LastSelectedItem.Priority = item.Priority;
                }
            }
        };
    }

    private void ToggleButton_OnChecked(object sender, RoutedEventArgs e)
    {
        // Uses the same F5/F6 gate as the grid. Here the row's IsActive is pushed to its children
        // with no snapshot comparison.
        if (!Keyboard.IsKeyDown(Key.F5) && !Keyboard.IsKeyDown(Key.F6))
            return;

        if (sender is CheckBox { DataContext: GeneratorSiteMapItemModel item })
        {
            if (DataContext is SiteMapGeneratorWindowViewModel vm)
            {
                vm.PageChildrenRecursiveAction(item, x => { x.IsActive = item.IsActive; });
            }
        }
    }
}
