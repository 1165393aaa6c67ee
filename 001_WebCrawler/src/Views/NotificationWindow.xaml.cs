/*
 * Shows a title and message in a window placed at the bottom-right of the work area, and closes it
 * after five seconds or on the close button. Both paths go through CloseNotification, which stops
 * the timer and hands closing to NotificationTool.
 */
using System.Windows;
using System.Windows.Threading;
using WebCrawler.Tools;

namespace WebCrawler.Views;

public partial class NotificationWindow : Window
{
    private DispatcherTimer? _closeTimer;
    private const int DurationMs = 5000;

    public NotificationWindow(string title, string message)
    {
        InitializeComponent();
        TitleTextBlock.Text = title;
        MessageTextBlock.Text = message;
        SetPosition();
        StartAutoCloseTimer();
    }

    /// <summary>Позиционирует окно в правом нижнем углу WorkArea.</summary>
    private void SetPosition()
    {
        var work = SystemParameters.WorkArea;
        // Keeps a 10-pixel margin: with work area right 1920 and Width 300, Left is 1610.
        Left = work.Right - Width - 10;
        Top = work.Bottom - Height - 10;
    }

    private void StartAutoCloseTimer()
    {
        _closeTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(DurationMs) };
        _closeTimer.Tick += OnCloseTimerTick;
        _closeTimer.Start();
    }

    private void CloseButton_Click(object sender, RoutedEventArgs e) { CloseNotification(); }

    private void CloseNotification()
    {
        _closeTimer?.Stop();
        _closeTimer = null;
        NotificationTool.CloseNotification(this);
    }

    private void OnCloseTimerTick(object? sender, EventArgs e) { CloseNotification(); }

    /// <summary>
    /// Stopping here too means no timer keeps running if the window is closed another way.
    /// </summary>
    protected override void OnClosed(EventArgs e)
    {
        base.OnClosed(e);
        _closeTimer?.Stop();
        _closeTimer = null;
    }
}
