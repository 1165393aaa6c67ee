/*
 * Keeps an attached ListBox scrolled to its newest entry. Once the list has loaded, the behavior
 * subscribes to change notifications from its ItemsSource, and every Add moves the inner
 * ScrollViewer to the bottom. The subscription is removed when the behavior detaches.
 */
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using System.Windows.Media;

namespace Updater.Behaviors;

public class ListBoxAutoScrollBehavior : Behavior<ListBox>
{
    protected override void OnAttached()
    {
        base.OnAttached();
        AssociatedObject.Loaded += AssociatedObject_Loaded;
    }

    protected override void OnDetaching()
    {
        base.OnDetaching();
        AssociatedObject.Loaded -= AssociatedObject_Loaded;

        if (AssociatedObject.ItemsSource is INotifyCollectionChanged incc)
            incc.CollectionChanged -= CollectionChanged;
    }

    private void AssociatedObject_Loaded(object sender, RoutedEventArgs e)
    {
        var incc = AssociatedObject.ItemsSource as INotifyCollectionChanged;

        if (incc != null)
        {
            // Removing the handler first keeps a single subscription when Loaded fires more than
            // once, such as after the list is re-added to the visual tree.
            incc.CollectionChanged -= CollectionChanged;
            incc.CollectionChanged += CollectionChanged;
        }
    }

    private void CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        // Only additions scroll; removals, replacements and resets leave the position unchanged.
        if (e.Action == NotifyCollectionChangedAction.Add)
        {
            ScrollToLastItem();
        }
    }

    private void ScrollToLastItem()
    {
        var scrollViewer = GetScrollViewer(AssociatedObject);

        if (scrollViewer != null)
        {
            scrollViewer.ScrollToBottom();
        }
    }

    /// <summary>
    /// Searches the visual tree depth first and returns the first ScrollViewer found, or null if
    /// there is none yet, for example before the template is applied.
    /// </summary>
    private ScrollViewer GetScrollViewer(DependencyObject obj)
    {
        for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
        {
            var child = VisualTreeHelper.GetChild(obj, i);

            if (child is ScrollViewer viewer)
                return viewer;

            var scrollViewer = GetScrollViewer(child);

            if (scrollViewer != null)
                return scrollViewer;
        }

        return null;
    }
}
