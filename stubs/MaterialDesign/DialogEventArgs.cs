// Stand-in for MaterialDesignThemes.Wpf (Material Design in XAML Toolkit), which no registry here
// serves: the DialogHost event arguments and handler types, only the members the crawler calls,
// written from its callers.
using System;

namespace MaterialDesignThemes.Wpf;

public delegate void DialogOpenedEventHandler(object sender, DialogOpenedEventArgs eventArgs);

public delegate void DialogClosingEventHandler(object sender, DialogClosingEventArgs eventArgs);

public delegate void DialogClosedEventHandler(object sender, DialogClosedEventArgs eventArgs);

/// <summary>Raised once the dialog content is shown.</summary>
public class DialogOpenedEventArgs : EventArgs
{
}

/// <summary>Raised before the dialog closes; <see cref="Cancel"/> keeps it open.</summary>
public class DialogClosingEventArgs : EventArgs
{
    public bool IsCancelled { get; private set; }

    public void Cancel() => IsCancelled = true;
}

/// <summary>Raised after the dialog has closed.</summary>
public class DialogClosedEventArgs : EventArgs
{
}
