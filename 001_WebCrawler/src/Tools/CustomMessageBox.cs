/*
 * Shows WPF message boxes on the application's UI thread through its dispatcher; Show blocks for
 * the answer and falls back to a direct call, while ShowAsync returns an awaitable result.
 */
using System;
using System.Threading.Tasks;
using System.Windows;

namespace WebCrawler.Tools;

public static class CustomMessageBox
{
    /// <summary>
    /// Синхронное отображения окна
    /// </summary>
    /// <param name="message"></param>
    /// <param name="title"></param>
    /// <param name="button"></param>
    /// <param name="icon"></param>
    /// <returns></returns>
    public static MessageBoxResult Show(string message,
        string title = "",
        MessageBoxButton button = MessageBoxButton.OK,
        MessageBoxImage icon = MessageBoxImage.Information)
    {
        // With no Application object there is no dispatcher, so the box opens on the calling
        // thread.
        if (Application.Current == null)
            return MessageBox.Show(message, title, button, icon);

        try
        {
            return Application.Current.Dispatcher.Invoke(() => MessageBox.Show(message, title, button, icon));
        }
        catch (Exception e) when (e is InvalidOperationException or System.ComponentModel.InvalidAsynchronousStateException)
        {
            // These are raised when the dispatcher is shutting down or cannot run the delegate;
            // showing the box directly still yields an answer.
            return MessageBox.Show(message, title, button, icon);
        }
    }

    /// <summary>
    /// Асинхронное отображения окна
    /// </summary>
    /// <param name="message"></param>
    /// <param name="title"></param>
    /// <param name="button"></param>
    /// <param name="icon"></param>
    /// <returns></returns>
    public static async Task<MessageBoxResult> ShowAsync(string message,
        string title = "",
        MessageBoxButton button = MessageBoxButton.OK,
        MessageBoxImage icon = MessageBoxImage.Information)
    {
        // There is no fallback here, so Application.Current must be set.
        return await Application.Current.Dispatcher
            .InvokeAsync(() => MessageBox.Show(message, title, button, icon));
    }
}
