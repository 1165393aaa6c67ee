/*
 * Shows notification windows stacked upward from the bottom-right of the desktop work area, with
 * an optional embedded sound. Under a shared lock, ShowNotification evicts the oldest window once
 * the limit is reached, creates the new one on the UI dispatcher and restacks them all;
 * CloseNotification removes one window and restacks the rest.
 */
using System.Collections.Generic;
using System.IO;
using System.Media;
using System.Reflection;
using System.Windows;
using WebCrawler.Views;

namespace WebCrawler.Tools;

public static class NotificationTool
{
    /// <summary>
    /// Ordered oldest first: index 0 sits at the bottom of the stack and is evicted first.
    /// </summary>
    private static List<NotificationWindow> _activeNotifications = new();
    private static readonly object _locker = new();
    private const int MaxNotifications = 5;

    /// <summary>
    /// Вывод уведомления об событии 
    /// </summary>
    /// <param name="message">Сообщение</param>
    /// <param name="title">Заголовок</param>
    /// <param name="soundName">Имя звука</param>
    public static void ShowNotification(string message, string title = "", string soundName = null)
    {
        try
        {
            // The name is looked up as a manifest resource under the "WebCrawler.Sound." prefix; a
            // missing resource, no name, or any exception falls back to the system beep.
            if (soundName != null)
            {
                using Stream soundStream = Assembly.GetExecutingAssembly()
                    .GetManifestResourceStream("WebCrawler.Sound." + soundName);
                if (soundStream != null)
                {
                    SoundPlayer player = new(soundStream);
                    player.Play();
                }
                else
                    SystemSounds.Beep.Play();
            }
            else
                SystemSounds.Beep.Play();
        }
        catch
        {
            SystemSounds.Beep.Play();
        }

        lock (_locker)
        {
            try
            {
                // With five already open, the oldest is closed first, so at most five remain after
                // adding; the lock is reentrant, so the nested lock in CloseNotification does not
                // block this thread.
                if (_activeNotifications.Count >= MaxNotifications)
                    CloseNotification(_activeNotifications[0]);

                // Windows are created and shown on the UI thread, and any error here is swallowed,
                // so a failed notification does not reach the caller.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    NotificationWindow notification = new(title, message);
                    _activeNotifications.Add(notification);
                    RePosition();
                    notification.Show();
                });
            }
            catch
            {
                // ignored
            }
        }
    }

    /// <summary>
    /// Закрыть уведомление
    /// </summary>
    /// <param name="window">Окно уведомления</param>
    public static void CloseNotification(NotificationWindow window)
    {
        lock (_locker)
        {
            try
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    window.Close();
                    _activeNotifications.Remove(window);
                    RePosition();
                });
            }
            catch
            {
                // ignored
            }
        }
    }

    /// <summary>
    /// Раздвигает все видимые уведомления
    /// </summary>
    private static void RePosition()
    {
        Rect desktopRect = SystemParameters.WorkArea;
        double height = desktopRect.Height;
        double width = desktopRect.Width;

        for (int i = 0; i < _activeNotifications.Count; i++)
        {
            // Each window is raised by its index times its own height; with 100-pixel windows,
            // index 2 gets Top = work-area height - 100 - 200.
            int top = i == 0 ? 0 : i * (int)_activeNotifications[i].Height;

            _activeNotifications[i].Top = height - _activeNotifications[i].Height - top;
            _activeNotifications[i].Left = width - _activeNotifications[i].Width;
        }
    }
}
