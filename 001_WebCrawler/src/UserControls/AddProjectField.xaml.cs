/*
 * Combo-box based input for adding, running and picking projects, whose behaviour is supplied by
 * the host through bindable command and data properties. Picking a list entry forwards it to
 * CommandSelectedItem and then clears the selection; typing opens the drop-down only when there is
 * text and something to show.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using WebCrawler.Models;

namespace WebCrawler.UserControls;

public partial class AddProjectField : UserControl
{
    public AddProjectField() => InitializeComponent();

    /// <summary>
    /// Commands and values are dependency properties so the host view can bind them; the commands
    /// default to null.
    /// </summary>
    public ICommand CommandRunExecute
    {
        get => (ICommand)GetValue(CommandRunExecuteProperty);
        set => SetValue(CommandRunExecuteProperty, value);
    }

    public ICommand CommandAddExecute
    {
        get => (ICommand)GetValue(CommandAddExecuteProperty);
        set => SetValue(CommandAddExecuteProperty, value);
    }

    public ICommand CommandClear
    {
        get => (ICommand)GetValue(CommandClearProperty);
        set => SetValue(CommandClearProperty, value);
    }

    public ICommand CommandDeleteProject
    {
        get => (ICommand)GetValue(CommandDeleteProjectProperty);
        set => SetValue(CommandDeleteProjectProperty, value);
    }

    public ICommand CommandSelectedItem
    {
        get => (ICommand)GetValue(CommandSelectedItemProperty);
        set => SetValue(CommandSelectedItemProperty, value);
    }

    public ObservableCollection<CustomMenuItemModel> ItemsSource
    {
        get => (ObservableCollection<CustomMenuItemModel>)GetValue(ItemsSourceProperty);
        set => SetValue(ItemsSourceProperty, value);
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
    
    public bool IsLoad
    {
        get => (bool)GetValue(IsLoadProperty);
        set => SetValue(IsLoadProperty, value);
    }

    private static readonly DependencyProperty CommandRunExecuteProperty = DependencyProperty.Register(
        nameof(CommandRunExecute), typeof(ICommand), typeof(AddProjectField), new PropertyMetadata(default));
    
    private static readonly DependencyProperty CommandAddExecuteProperty = DependencyProperty.Register(
        nameof(CommandAddExecute), typeof(ICommand), typeof(AddProjectField), new PropertyMetadata(default));
    
    private static readonly DependencyProperty CommandClearProperty = DependencyProperty.Register(
        nameof(CommandClear), typeof(ICommand), typeof(AddProjectField), new PropertyMetadata(default));

    private static readonly DependencyProperty CommandDeleteProjectProperty = DependencyProperty.Register(
        nameof(CommandDeleteProject), typeof(ICommand), typeof(AddProjectField), new PropertyMetadata(default));
    
    private static readonly DependencyProperty CommandSelectedItemProperty = DependencyProperty.Register(
        nameof(CommandSelectedItem), typeof(ICommand), typeof(AddProjectField), new PropertyMetadata(default));
    
    private static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
        nameof(ItemsSource), typeof(ObservableCollection<CustomMenuItemModel>), typeof(AddProjectField),
        new PropertyMetadata(default));

    /// <summary>
    /// Text and Placeholder default to an empty string rather than null, and IsLoad defaults to
    /// false.
    /// </summary>
    private static readonly DependencyProperty TextProperty = DependencyProperty.Register(
        nameof(Text), typeof(string), typeof(AddProjectField), new PropertyMetadata(string.Empty));

    private static readonly DependencyProperty PlaceholderProperty = DependencyProperty.Register(
        nameof(Placeholder), typeof(string), typeof(AddProjectField), new PropertyMetadata(string.Empty));

    private static readonly DependencyProperty IsLoadProperty = DependencyProperty.Register(
        nameof(IsLoad), typeof(bool), typeof(AddProjectField), new PropertyMetadata(false));

    private void ComboBoxProjectList_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Only reacts when a real model is selected; the reset below fires SelectionChanged again
        // with a null item, which this check ignores, so there is no loop.
        if (sender is ComboBox c && c.SelectedItem is CustomMenuItemModel m)
        {
            CommandSelectedItem.Execute(m);

            // Clearing the selection lets the same entry be picked again and raise a new event;
            // without it, choosing the current item would do nothing.
            c.SelectedIndex = -1;
            c.SelectedItem = null;
            c.SelectedValue = null;
        }
    }

    private void ComboBoxProjectList_OnKeyUp(object sender, KeyEventArgs e)
    {
        if (sender is ComboBox c)
        {
            // Items is a CollectionView, so its Count reflects the current filtered view; an empty
            // field or no matches keeps the list closed.
            c.IsDropDownOpen = c.Text.Length > 0 && ((CollectionView)c.Items).Count > 0;

            // Collapses any selection in the editable text box to a caret at its end, so the next
            // keystroke adds to the text instead of replacing the highlighted part.
            if (e.OriginalSource is TextBox tx)
                tx.Select(tx.SelectionStart + tx.SelectionLength, 0);
        }
    }
}
