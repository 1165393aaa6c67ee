namespace WebCrawler.Helpers
{
    /// <summary>
    /// Process-wide flags shared by the main window and its dialogs; nothing locks them, so each is
    /// read and reset on the UI side.
    /// </summary>
    public static class AppState
    {
        /// <summary>
        /// Выполняется сканер
        /// </summary>
        public static ScannerStateStatus ScannerState { get; set; }

        /// <summary>
        /// Флаг упровления доступом к функции проверки входящих писем
        /// </summary>
        public static bool IsIncomingMessageCheckInProgress { get; set; }

        /// <summary>
        /// Был добавлен новый проект
        /// </summary>
        public static bool IsHasBeenAddedProject { get; set; }

        /// <summary>
        /// Был запущен процесс анализа
        /// </summary>
        public static bool IsHasBeenRunScanner { get; set; }

        /// <summary>
        /// Идёт очистка базы данных проекта
        /// </summary>
        public static bool ProcessRemoveInfoFromDatabase { get; set; }

        public static void ScannerRunning() => ScannerState = ScannerStateStatus.Started;

        public static void ScannerStopping() => ScannerState = ScannerStateStatus.Stopping;

        public static void ScannerStopped() => ScannerState = ScannerStateStatus.Stopped;

        private static bool _isUILocked;

        /// <summary>
        /// Runs the action unless another one started here is still running.
        /// </summary>
        public static async void UILocker(Func<Task> action)
        {
            if (_isUILocked)
            {
                return;
            }
            _isUILocked = true;
            try
            {
                await action();
            }
            finally
            {
                _isUILocked = false;
            }
        }
    }
}
