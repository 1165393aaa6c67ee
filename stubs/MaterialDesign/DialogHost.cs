// Stand-in for MaterialDesignThemes.Wpf (Material Design in XAML Toolkit), which no registry here
// serves: DialogHost, only the members the crawler calls, written from its callers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;

[assembly: XmlnsDefinition("http://materialdesigninxaml.net/winfx/xaml/themes", "MaterialDesignThemes.Wpf")]

namespace MaterialDesignThemes.Wpf;

/// <summary>
/// Shows its own content and, while a dialog is open, a dimming layer over it that holds the
/// dialog content. One dialog at a time per host; hosts are found by <see cref="Identifier"/>
/// among the loaded ones.
/// </summary>
public class DialogHost : ContentControl
{
    private const string ContentPartName = "PART_Content";
    private const string DialogPartName = "PART_DialogContent";

    private static readonly List<DialogHost> LoadedHosts = new();

    /// <summary>
    /// Closes the open dialog of the host the command is routed to, with the command parameter as
    /// the result. Executed with a null target, it starts at the focused element and bubbles up to
    /// the first enclosing host whose dialog is open.
    /// </summary>
    public static RoutedCommand CloseDialogCommand { get; } = new(nameof(CloseDialogCommand), typeof(DialogHost));

    public static readonly DependencyProperty IdentifierProperty = DependencyProperty.Register(
        nameof(Identifier), typeof(object), typeof(DialogHost), new PropertyMetadata(null));

    private static readonly DependencyPropertyKey IsOpenPropertyKey = DependencyProperty.RegisterReadOnly(
        nameof(IsOpen), typeof(bool), typeof(DialogHost), new PropertyMetadata(false, OnIsOpenChanged));

    public static readonly DependencyProperty IsOpenProperty = IsOpenPropertyKey.DependencyProperty;

    private static readonly DependencyProperty DialogContentProperty = DependencyProperty.Register(
        "DialogContent", typeof(object), typeof(DialogHost), new PropertyMetadata(null));

    private Session _session;
    private ContentPresenter _contentPart;
    private ContentPresenter _dialogPart;
    private IInputElement _focusBeforeOpen;

    static DialogHost()
    {
        // Its own style key, so that no theme's ContentControl style replaces the template below.
        DefaultStyleKeyProperty.OverrideMetadata(typeof(DialogHost), new FrameworkPropertyMetadata(typeof(DialogHost)));
        TemplateProperty.OverrideMetadata(typeof(DialogHost), new FrameworkPropertyMetadata(CreateTemplate()));
    }

    public DialogHost()
    {
        CommandBindings.Add(new CommandBinding(CloseDialogCommand, OnCloseDialogExecuted, OnCloseDialogCanExecute));
        Loaded += (_, _) =>
        {
            if (!LoadedHosts.Contains(this))
                LoadedHosts.Add(this);
        };
        Unloaded += (_, _) => LoadedHosts.Remove(this);
    }

    /// <summary>The name <see cref="Show(object, object)"/> and <see cref="Close(object)"/> look the host up by.</summary>
    public object Identifier
    {
        get => GetValue(IdentifierProperty);
        set => SetValue(IdentifierProperty, value);
    }

    public bool IsOpen => (bool)GetValue(IsOpenProperty);

    /// <summary>Shows <paramref name="content"/> in the loaded host with this identifier; completes with the close parameter.</summary>
    public static Task<object> Show(object content, object identifier)
        => Show(content, identifier, null, null, null);

    /// <exception cref="InvalidOperationException">No loaded host has this identifier, or its dialog is already open.</exception>
    public static Task<object> Show(object content, object identifier,
        DialogOpenedEventHandler openedEventHandler,
        DialogClosingEventHandler closingEventHandler,
        DialogClosedEventHandler closedEventHandler)
    {
        ArgumentNullException.ThrowIfNull(content);
        return FindHost(identifier).Open(content, openedEventHandler, closingEventHandler, closedEventHandler);
    }

    /// <summary>Closes the open dialog of the host with this identifier; Show then returns null.</summary>
    /// <exception cref="InvalidOperationException">No loaded host has this identifier, or its dialog is not open.</exception>
    public static void Close(object identifier)
    {
        var host = FindHost(identifier);
        if (host._session is null)
            throw new InvalidOperationException($"The DialogHost \"{identifier}\" has no open dialog.");
        host.CloseDialog(null);
    }

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        _contentPart = GetTemplateChild(ContentPartName) as ContentPresenter;
        _dialogPart = GetTemplateChild(DialogPartName) as ContentPresenter;
        UpdateContentPart();
    }

    private static DialogHost FindHost(object identifier)
        => LoadedHosts.FirstOrDefault(h => Equals(h.Identifier, identifier))
           ?? throw new InvalidOperationException($"No loaded DialogHost has the identifier \"{identifier}\".");

    private Task<object> Open(object content,
        DialogOpenedEventHandler opened, DialogClosingEventHandler closing, DialogClosedEventHandler closed)
    {
        if (_session is not null)
            throw new InvalidOperationException($"The DialogHost \"{Identifier}\" already has an open dialog.");

        _session = new Session(closing, closed);
        _focusBeforeOpen = Keyboard.FocusedElement;
        SetValue(DialogContentProperty, content);
        SetValue(IsOpenPropertyKey, true);

        opened?.Invoke(this, new DialogOpenedEventArgs());

        // Keyboard focus goes into the dialog once it is laid out, so that commands executed with
        // a null target (CloseDialogCommand) start inside it and bubble up to this host.
        Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(FocusDialog));
        return _session.Result.Task;
    }

    private void CloseDialog(object parameter)
    {
        var session = _session;
        if (session is null)
            return;

        var closingArgs = new DialogClosingEventArgs();
        session.Closing?.Invoke(this, closingArgs);
        if (closingArgs.IsCancelled || !ReferenceEquals(session, _session))
            return;

        _session = null;
        SetValue(IsOpenPropertyKey, false);
        ClearValue(DialogContentProperty);

        var restore = _focusBeforeOpen;
        _focusBeforeOpen = null;
        if (restore is not null)
            Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() =>
            {
                if (_session is null) // not when a Closed handler has already shown the next dialog
                    Keyboard.Focus(restore);
            }));

        session.Closed?.Invoke(this, new DialogClosedEventArgs());
        session.Result.TrySetResult(parameter);
    }

    private void FocusDialog()
    {
        if (_session is null)
            return;
        if (_dialogPart is null || !_dialogPart.MoveFocus(new TraversalRequest(FocusNavigationDirection.First)))
            Focus(); // nothing focusable in the dialog: the host itself keeps the focus inside it
    }

    private void OnCloseDialogCanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
        // Left unhandled while closed, so the command goes on to an enclosing host.
        if (_session is null)
            return;
        e.CanExecute = true;
        e.Handled = true;
    }

    private void OnCloseDialogExecuted(object sender, ExecutedRoutedEventArgs e)
    {
        CloseDialog(e.Parameter);
        e.Handled = true;
    }

    private static void OnIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        => ((DialogHost)d).UpdateContentPart();

    /// <summary>The host's own content is disabled under an open dialog: no clicks, keys or focus reach it.</summary>
    private void UpdateContentPart()
    {
        if (_contentPart is not null)
            _contentPart.IsEnabled = !IsOpen;
    }

    private static ControlTemplate CreateTemplate()
    {
        var content = new FrameworkElementFactory(typeof(ContentPresenter), ContentPartName);
        content.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(ContentProperty));
        content.SetValue(ContentPresenter.ContentTemplateProperty, new TemplateBindingExtension(ContentTemplateProperty));

        var dialog = new FrameworkElementFactory(typeof(ContentPresenter), DialogPartName);
        dialog.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(DialogContentProperty));

        var card = new FrameworkElementFactory(typeof(Border));
        card.SetValue(Border.BackgroundProperty, Brushes.White);
        card.SetValue(Border.PaddingProperty, new Thickness(16));
        card.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center);
        card.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
        card.AppendChild(dialog);

        var dim = new SolidColorBrush(Color.FromArgb(0x80, 0, 0, 0));
        dim.Freeze();
        var overlay = new FrameworkElementFactory(typeof(Border));
        overlay.SetValue(Border.BackgroundProperty, dim);
        overlay.SetValue(VisibilityProperty, new TemplateBindingExtension(IsOpenProperty) { Converter = new BooleanToVisibilityConverter() });
        overlay.AppendChild(card);

        var root = new FrameworkElementFactory(typeof(Grid));
        root.AppendChild(content);
        root.AppendChild(overlay);

        var template = new ControlTemplate(typeof(DialogHost)) { VisualTree = root };
        template.Seal();
        return template;
    }

    private sealed class Session
    {
        public Session(DialogClosingEventHandler closing, DialogClosedEventHandler closed)
        {
            Closing = closing;
            Closed = closed;
        }

        public DialogClosingEventHandler Closing { get; }
        public DialogClosedEventHandler Closed { get; }
        public TaskCompletionSource<object> Result { get; } = new(TaskCreationOptions.RunContinuationsAsynchronously);
    }
}
