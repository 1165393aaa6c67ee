// Stand-in for System.Windows.Interactivity (Expression Blend SDK), which no registry here serves:
// only the members the Updater calls, written from its callers.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/expression/2010/interactivity", "System.Windows.Interactivity")]

namespace System.Windows.Interactivity;

/// <summary>A behaviour that is attached to one element at a time.</summary>
public abstract class Behavior : DependencyObject
{
    protected DependencyObject AssociatedElement { get; private set; }

    internal void Attach(DependencyObject element)
    {
        AssociatedElement = element;
        OnAttached();
    }

    internal void Detach()
    {
        OnDetaching();
        AssociatedElement = null;
    }

    protected virtual void OnAttached() { }

    protected virtual void OnDetaching() { }
}

public abstract class Behavior<T> : Behavior where T : DependencyObject
{
    protected T AssociatedObject => (T)AssociatedElement;
}

/// <summary>Attaches each behaviour added to it to the element that owns the collection.</summary>
public class BehaviorCollection : Collection<Behavior>
{
    private readonly DependencyObject _owner;

    internal BehaviorCollection(DependencyObject owner)
    {
        _owner = owner;
    }

    protected override void InsertItem(int index, Behavior item)
    {
        base.InsertItem(index, item);
        item.Attach(_owner);
    }

    protected override void RemoveItem(int index)
    {
        this[index].Detach();
        base.RemoveItem(index);
    }
}

public static class Interaction
{
    private static readonly DependencyProperty BehaviorsProperty =
        DependencyProperty.RegisterAttached("ShadowBehaviors", typeof(BehaviorCollection), typeof(Interaction));

    public static BehaviorCollection GetBehaviors(DependencyObject element)
    {
        if (element.GetValue(BehaviorsProperty) is not BehaviorCollection behaviors)
        {
            behaviors = new BehaviorCollection(element);
            element.SetValue(BehaviorsProperty, behaviors);
        }
        return behaviors;
    }
}
