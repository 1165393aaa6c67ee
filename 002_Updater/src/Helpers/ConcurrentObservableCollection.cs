/*
 * An ObservableCollection whose mutations and change notifications each run under one private
 * lock, so concurrent writers take turns. The monitor is reentrant, so the nested path Add,
 * InsertItem, OnCollectionChanged takes the same lock three times on one thread without blocking.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Net.NetworkInformation;

namespace Updater.Helpers;

public class ConcurrentObservableCollection<T> : ObservableCollection<T>
{
    public override event NotifyCollectionChangedEventHandler CollectionChanged { add => base.CollectionChanged += value; remove => base.CollectionChanged -= value; }
    
    private readonly object _syncRoot = new object();
   
    protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
    {
        lock (_syncRoot)
        {
            base.OnCollectionChanged(e);
        }
    }

    /// <summary>
    /// Hides the base Add. Calls made through a Collection&lt;T&gt; or IList&lt;T&gt; reference
    /// skip this method but still reach the locked InsertItem.
    /// </summary>
    public new void Add(T item)
    {
        lock (_syncRoot)
        {
            base.Add(item);
        }
    }

    protected override void InsertItem(int index, T item)
    {
        lock (_syncRoot)
        {
            base.InsertItem(index, item);
        }
    }

    protected override void RemoveItem(int index)
    {
        lock (_syncRoot)
        {
            base.RemoveItem(index);
        }
    }

    protected override void SetItem(int index, T item)
    {
        lock (_syncRoot)
        {
            base.SetItem(index, item);
        }
    }

    protected override void ClearItems()
    {
        lock (_syncRoot)
        {
            base.ClearItems();
        }
    }
}
