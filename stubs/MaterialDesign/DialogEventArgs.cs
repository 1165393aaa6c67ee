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
    public DialogClosingEventArgs(object parameter)
    {
        Parameter = parameter;
    }

    /// <summary>What Close or CloseDialogCommand was given.</summary>
    public object Parameter { get; }

    public bool IsCancelled { get; private set; }

    public void Cancel() => IsCancelled = true;
}

/// <summary>Raised after the dialog has closed.</summary>
public class DialogClosedEventArgs : EventArgs
{
    public DialogClosedEventArgs(object parameter)
    {
        Parameter = parameter;
    }

    /// <summary>What Close or CloseDialogCommand was given; also the result of Show.</summary>
    public object Parameter { get; }
}
